/*
 * Holds a trade's shipment summary and its transit steps. The three notifying properties raise
 * PropertyChanged with their own names, which TradePage matches as strings; tid does not notify.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace CloudTaobao
{
    public class TransForm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public backing field: assigning it directly skips the change notification.
        /// </summary>
        public string _out_sid;
        public string out_sid
        {
            get { return _out_sid; }
            set
            {
                _out_sid = value;
                NotifyPropertyChanged("out_sid");
            }
        }

        public string _company_name;
        public string company_name {
            get { return _company_name; }
            set
            {
                _company_name = value;
                NotifyPropertyChanged("company_name");
            }
        }

        public string tid { get; set; }

        public string _status;
        public string status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyPropertyChanged("status");
            }
        }

        /// <summary>
        /// Observable, so a bound list sees steps as they are added or removed.
        /// </summary>
        public ObservableCollection<TransitStepInfo> transitStepInfos { get; set; }

        public TransForm()
        {
            // Backing fields are set directly, so construction raises no events.
            _out_sid = "";
            _company_name = "";
            tid = "";
            _status = "";
            transitStepInfos = new ObservableCollection<TransitStepInfo>();
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
