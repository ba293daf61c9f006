/*
 * The app's saved settings, over IsolatedStorageSettings.ApplicationSettings. A missing key reads
 * as its default; each write is saved at once.
 */
using System.IO.IsolatedStorage;

namespace CloudTaobao.Util
{
    public class AppSettings
    {
        /// <summary>
        /// One store shared by the whole app, so every new AppSettings sees the same values; Utils
        /// and Settings create a fresh one each time they need it.
        /// </summary>
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        T read<T>(string key, T defaultValue)
        {
            T value;
            // TryGetValue gives false for a key never written, so the default is returned without
            // storing it.
            return settings.TryGetValue<T>(key, out value) ? value : defaultValue;
        }

        void write(string key, object value)
        {
            settings[key] = value;
            // Saving on each write means a caller setting several properties saves several times,
            // but every value is stored before Quit ends the app.
            settings.Save();
        }

        // 是否已登录
        public bool valid
        {
            get { return read("valid", false); }
            set { write("valid", value); }
        }

        public string top_session
        {
            get { return read("top_session", ""); }
            set { write("top_session", value); }
        }

        public string nick
        {
            get { return read("nick", ""); }
            set { write("nick", value); }
        }

        public string token
        {
            get { return read("token", ""); }
            set { write("token", value); }
        }

        // 首次运行提示是否还未显示
        public bool first
        {
            // Reads true until something writes false, so the prompt keeps showing until then.
            get { return read("first", true); }
            set { write("first", value); }
        }

        // 最近一次搜索的关键字，推荐商品用它
        public string query
        {
            get { return read("query", ""); }
            set { write("query", value); }
        }

        // 每页结果数
        public int recordsNum
        {
            // The default 20 is one of the three counts the Settings page offers.
            get { return read("recordsNum", 20); }
            set { write("recordsNum", value); }
        }

        // 搜索结果是否显示图片
        public bool isShowPic
        {
            get { return read("isShowPic", true); }
            set { write("isShowPic", value); }
        }
    }
}
