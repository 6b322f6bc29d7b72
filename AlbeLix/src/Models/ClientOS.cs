using System.Collections.Generic;
using System.Text;

namespace AlbeLix.Models {
    /// <summary>
    /// Сведения о операционной системе, загружающей приложение.
    /// </summary>
    public class ClientOS {
        /// <summary>
        /// The list starts empty so that ToString can join it without a null check. Assigning null
        /// to NetVersions later makes the join in ToString throw.
        /// </summary>
        public ClientOS() {
            NetVersions = new List<string>();
        }

        /// <summary>
        /// Семейство Windows (например, "Windows Server 2019", "Windows 7")
        /// </summary>
        public string Family { get; set; }
        /// <summary>
        /// Редакция Windows (например, "Professional", "Home", "Корпоративная")
        /// </summary>
        public string Edition { get; set; }
        /// <summary>
        /// Версия Windows (например, "6.1", "10.0")
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Обновление Windows (например, "SP1", "RS3").
        /// </summary>
        public string Update { get; set; }
        /// <summary>
        /// Подробнее (например, "64-bit Edition", "Start Edition")
        /// </summary>
        public string Details { get; set; }
        /// <summary>
        /// Платформа Windows (например, "NT")
        /// </summary>
        public string Platform { get; set; }
        /// <summary>
        /// Информация об архитектуре системы (например, 8664)
        /// </summary>
        public int Architecture { get; set; }
        /// <summary>
        /// Информация о ревизии системы (например, 1801)
        /// </summary>
        public int Revision { get; set; }
        /// <summary>
        /// Информация о языке системы (например, "ru-RU")
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Номер пакета обновления системы
        /// </summary>
        public int ServicePack { get; set; }
        /// <summary>
        /// Сборка ОС (или кумулятивное обновление, например, 27095)
        /// </summary>
        public int BuildNumber { get; set; }
        /// <summary>
        /// Установленные виды .NET Framework, к примеру 4.0
        /// </summary>
        public List<string> NetVersions { get; set; }

        /// <summary>
        /// Prints one "Name: value" line per property. A null string prints as an empty value, and
        /// an unset number prints as 0. For example, NetVersions {"4.0", "4.8"} gives "NetVersion:
        /// 4.0, 4.8", and an empty list gives "NetVersion: ".
        /// </summary>
        public override string ToString() {
            StringBuilder b = new StringBuilder();
            b.AppendLine("Family: " + Family);
            b.AppendLine("Edition: " + Edition);
            b.AppendLine("Version: " + Version);
            b.AppendLine("Update: " + Update);
            b.AppendLine("Details: " + Details);
            b.AppendLine("Architecture: " + Architecture.ToString());
            b.AppendLine("Revision: " + Revision.ToString());
            b.AppendLine("Platform: " + Platform);
            b.AppendLine("Language: " + Language);
            b.AppendLine("ServicePack: " + ServicePack.ToString());
            b.AppendLine("BuildNumber: " + BuildNumber.ToString());
            // The label is singular, so anything that parses this text must match "NetVersion".
            b.AppendLine("NetVersion: " + string.Join(", ", NetVersions));
            return b.ToString();
        }
    }
}
