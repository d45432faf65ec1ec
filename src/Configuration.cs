/*
 * Holds the service settings and fills them from an XML file named peltafen.cfg that sits next to
 * the running assembly. InitConfig deserializes a second Configuration instance and copies its six
 * settings onto this one, so an object callers already hold becomes populated in place. InitConfig
 * does not let exceptions escape. It returns false and leaves the cause in LastException.
 */
using System.Reflection;
using System.Xml.Serialization;

namespace PeltaFen
{
    public class Configuration
    {
        /// <summary>
        /// Хост API
        /// </summary>
        public string ApiHost { get; set; }

        /// <summary>
        /// Таймаут запросов
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Таймер для проверки здоровья CDN (миллисекунды)
        /// </summary>
        public int HealthTimer { get; set; }

        /// <summary>
        /// Учетные записи клиентов
        /// </summary>
        public List<ClientToken> ClientTokens { get; set; }

        /// <summary>
        /// Порт сервера
        /// </summary>
        public int ServicePort { get; set; }

        /// <summary>
        /// Порт сервера без SSL
        /// </summary>
        public int ServicePortNoSsl { get; set; }

        // --------------------------------------------------------

        protected string ConfigFileName = "peltafen.cfg";
        /// <summary>
        /// Resolved on every read from the directory of the executing assembly rather than the
        /// process working directory, so a service started from another folder still finds the
        /// file.
        /// </summary>
        protected string ConfigFilePath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ConfigFileName);

        public Configuration()
        {
        }

        /// <summary>
        /// Marked XmlIgnore so the serializer neither reads nor writes it. It is set only on the
        /// paths where InitConfig returns false.
        /// </summary>
        [XmlIgnore]
        public Exception LastException { get; private set; }

        /// <summary>
        /// Загрузка конфигурации
        /// </summary>
        public bool InitConfig()
        {
            try
            {
                if (!File.Exists(ConfigFilePath))
                {
                    LastException = new Exception($"Не найден файл конфигурации сервиса");
                    return false;
                }

                using (FileStream fs = File.Open(ConfigFilePath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                    // A malformed file or a root element that does not match Configuration throws
                    // here, and the catch below turns that into a false result.
                    Configuration config = (Configuration)serializer.Deserialize(fs);
                    fs.Close();

                    ApiHost = config.ApiHost;
                    Timeout = config.Timeout;
                    HealthTimer = config.HealthTimer;
                    ServicePort = config.ServicePort;
                    ServicePortNoSsl = config.ServicePortNoSsl;
                    // The deserialized list object is assigned directly to this instance.
                    ClientTokens = config.ClientTokens;
                    return true;
                }
            }
            catch(Exception ex)
            {
                LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Pairs a client identifier with the API key sent for that client. Environment also uses
        /// the first entry's key for CDN list and health requests.
        /// </summary>
        public class ClientToken
        {
            public string Token { get; set; }
            public string ClientId { get; set; }
        }
    }
}
