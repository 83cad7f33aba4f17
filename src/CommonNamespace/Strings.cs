namespace CommonNamespace
{
    /// <summary>
    /// Класс строк, использующихся в проекте  
    /// </summary>
    class Strings
    {
        /// <summary>
        /// О приложении
        /// </summary>
        public const string _AppName = "АДИ Поверка";
        /// <summary>
        /// Описание приложения
        /// </summary>
        public const string _AppDescr = "Программа для поверки прибора АДИ";
        /// <summary>
        /// Версия прилжения
        /// </summary>
        public const string _AppVersion = "Версия 1.00";
        /// <summary>
        /// Разработчик приложения
        /// </summary>
        public const string _AppCompany = "ООО \"Welsatia\"";
        /// <summary>
        /// Копирайт
        /// </summary>
        public const string _AppCopyright = "Copyright Welsatia © 2020";
        /// <summary>
        /// "О программе" - используется в MessageBox
        /// </summary>
        public const string _About = "О программе";
        /// <summary>
        /// "Исключение" - строка для MessageBox
        /// </summary>
        public const string _Exception = "Исключение";
        /// <summary>
        /// Строка (не готов порт)
        /// </summary>
        public const string _CommNotReady = "Последовательный порт {0} не готов. Возможно, он занят другим приложением!";
        /// <summary>
        /// "Операция успешно завершена!" - для MessageBox
        /// </summary>
        public const string _Completed = "Операция успешно завершена!";
        /// <summary>
        /// "Неизвестный тип соединения!" - для MessageBox
        /// </summary>
        public const string _UnknownConnectionType = "Неизвестный тип соединения!";
        /// <summary>
        /// "Неизвестный протокол!" - для MessageBox
        /// </summary>
        public const string _UnknownProtocolType = "Неизвестный протокол!";
        /// <summary>
        /// "Модем не найден!" - для MessageBox
        /// </summary>
        public const string _ModemNotFound = "Модем не найден!";
        /// <summary>
        /// "АДИ" - Целевое устройство - для MessageBox
        /// </summary>
        public const string _TargetDevice = "АДИ"; 
        /// <summary>
        /// Кодовое имя приложения
        /// Строка может быть использована, например, для создания
        /// системных имен объектов, которые не пересекаются с
        /// другими приложениями. В том числе, и разных версий данного
        /// приложения.
        /// </summary>
        public const string _EngAppName = "poverka";
    }
}
