/*
 * Profile of one account: nickname, UID, two credit records, location, avatar, email and a
 * creation value. The constructor gives every property a non-null starting value: empty strings
 * and new Credit and Location objects. Code can therefore read nested values such as
 * buyerCredit.levelUri straight away, unless a setter later replaces an object with null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CloudTaobao
{
    public class User
    {
        public User()
        {
            this.nickName = "";
            this.UID = "";
            this.buyerCredit = new Credit();
            this.sellerCredit = new Credit();
            this.Location = new Location();
            this.Avatar = "";
            this.Email = "";
            this.Created = "";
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
        public Credit buyerCredit
        {
            get;
            set;
        }
        public Credit sellerCredit
        {
            get;
            set;
        }
        public Location Location
        {
            get;
            set;
        }
        public string Avatar
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        public string Created
        {
            get;
            set;
        }
    }
}
