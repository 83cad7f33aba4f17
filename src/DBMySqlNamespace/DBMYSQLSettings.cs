using CommonNamespace;

namespace DBMySqlNamespace
{
    /// <summary>
    /// MySQL connection parameters read from Settings\mysqlsettings.txt (XML, UTF-8). The program
    /// only reads this file and never writes it; elements missing from the file keep the defaults
    /// below.
    /// </summary>
    public class DBMYSQLSettings
    {
        private string _ipAddress = "127.0.0.1";    // сетевой адрес сервера
        private string _ipPort = "3306";            // сетевой порт сервера
        private string _login = "";                 // имя пользователя
        private string _password = "";              // пароль

        public DBMYSQLSettings()
        {
        }

        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public string IpPort
        {
            get { return _ipPort; }
            set { _ipPort = value; }
        }

        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read as DBMYSQLSettings.
        /// </summary>
        public static DBMYSQLSettings Load(string filename)
        {
            return Serializer.Load(typeof(DBMYSQLSettings), filename) as DBMYSQLSettings;
        }
    }
}
