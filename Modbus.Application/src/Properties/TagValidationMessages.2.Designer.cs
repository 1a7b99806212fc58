namespace Modbus.Application.Properties {
    using global::System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TagValidationMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TagValidationMessages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Modbus.Application.Properties.TagValidationMessages", typeof(TagValidationMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка(и) в таблице тегов компонента: {0}.  Проверьте, существует ли адрес регистра в устройстве и разрешены ли к чтению/записи {1} бит(а).
        /// </summary>
        public static string DeviceTagErrorAddress {
            get {
                return ResourceManager.GetString("DeviceTagErrorAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на начальный адрес превышает конечный.
        /// </summary>
        public static string HighTagRange {
            get {
                return ResourceManager.GetString("HighTagRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недопустимый адрес.
        /// </summary>
        public static string InvalidAddress {
            get {
                return ResourceManager.GetString("InvalidAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Некорректный адрес начала регистра.
        /// </summary>
        public static string InvalidStartAddressText {
            get {
                return ResourceManager.GetString("InvalidStartAddressText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Некорректный адрес (нет регистра).
        /// </summary>
        public static string InvalidTagAddress {
            get {
                return ResourceManager.GetString("InvalidTagAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на некорректное количество тегов в таблице компонента {0}.
        /// </summary>
        public static string InvalidTagCount {
            get {
                return ResourceManager.GetString("InvalidTagCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на некорректный диапазон тегов.
        /// </summary>
        public static string InvalidTagRange {
            get {
                return ResourceManager.GetString("InvalidTagRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на адрес начала меньше адреса конца.
        /// </summary>
        public static string LowTagRange {
            get {
                return ResourceManager.GetString("LowTagRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на нет свободного места для тегов в карте регистров.
        /// </summary>
        public static string NoSpaceForTagsInRegisterMap {
            get {
                return ResourceManager.GetString("NoSpaceForTagsInRegisterMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подсказка: если вы физически подключили ввод/вывод к другому устройству, то может возникнуть конфликт тегов (операции с тегами будут прерываться). Решением может стать удаление нескольких последних строк или редактирование начальных адресов в таблице {0}.
        /// </summary>
        public static string RemoveTagsHint {
            get {
                return ResourceManager.GetString("RemoveTagsHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка(и) адреса в таблице тегов компонента: {0}.  Проверьте, существует ли адрес регистра в устройстве {1}.
        /// </summary>
        public static string TagErrorAddress {
            get {
                return ResourceManager.GetString("TagErrorAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи в переменную ввода/вывода.
        /// </summary>
        public static string TagErrorVariableWrite {
            get {
                return ResourceManager.GetString("TagErrorVariableWrite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Что это значит?.
        /// </summary>
        public static string TagHelpQuestion {
            get {
                return ResourceManager.GetString("TagHelpQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка адреса при старте.
        /// </summary>
        public static string TagTitleAddressError {
            get {
                return ResourceManager.GetString("TagTitleAddressError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка данных.
        /// </summary>
        public static string TagTitleCommonError {
            get {
                return ResourceManager.GetString("TagTitleCommonError", resourceCulture);
            }
        }
    }
}
