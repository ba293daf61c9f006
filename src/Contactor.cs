/*
 * Holds one contact's nickname, UID and last date as strings, each starting empty. Equality is
 * decided by nickname alone, so two contacts with different UIDs or dates still compare equal when
 * their nicknames match.
 */
using System;
using System.Windows;

namespace CloudTaobao
{
    public class Contactor
    {
        public Contactor()
        {
            this.nickName = "";
            this.UID = "";
            this.LastDate = "";
        }

        public string nickName
        {
            get;
            set;
        }
        public string UID
        {
            get;
            set;
        }
        public string LastDate
        {
            get;
            set;
        }
        public override bool Equals(System.Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            Contactor cont = (Contactor)obj;
            // A null nickname on the other object never matches, even when this one's nickname is
            // also null.
            if (cont.nickName == null)
                return false;
            else if (cont.nickName.Equals(this.nickName))
                return true;
            return false;
        }

    }

}
