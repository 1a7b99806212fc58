namespace Modbus.Application.Properties {
    /// <summary>
    ///   Затипизированный класс ресурсов для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str, или перестройте свой проект VS.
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
        ///   Ищет локализованную строку, похожую на The starting address for placing tags is out of the register card range..
        /// </summary>
        public static string DeviceTagErrorAddress {
            get {
                return ResourceManager.GetString("DeviceTagErrorAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The starting address is in range of valid tags.
        /// </summary>
        public static string HighTagRange {
            get {
                return ResourceManager.GetString("HighTagRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The starting address is invalid..
        /// </summary>
        public static string InvalidStartAddress {
            get {
                return ResourceManager.GetString("InvalidStartAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The starting address is already taken. Please select another address..
        /// </summary>
        public static string InvalidStartAddressHelpText {
            get {
                return ResourceManager.GetString("InvalidStartAddressHelpText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на There are not enough free registers to place launch tags of the specified quantity..
        /// </summary>
        public static string InvalidTagCount {
            get {
                return ResourceManager.GetString("InvalidTagCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The starting address is invalid..
        /// </summary>
        public static string InvalidTagRange {
            get {
                return ResourceManager.GetString("InvalidTagRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The starting address precedes the address of the first valid tag on the device register card..
        /// </summary>
        public static string LowTagRange {
            get {
                return ResourceManager.GetString("LowTagRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на On the device register card, the tags are no space for placement of launch tags..
        /// </summary>
        public static string NoSpaceForTagsInRegisterMap {
            get {
                return ResourceManager.GetString("NoSpaceForTagsInRegisterMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Remove some tags or start address, then try again..
        /// </summary>
        public static string RemoveTagsHint {
            get {
                return ResourceManager.GetString("RemoveTagsHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The starting address is already occupied..
        /// </summary>
        public static string TagErrorAddress {
            get {
                return ResourceManager.GetString("TagErrorAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Choose the address space, specify the starting address and the number of tags..
        /// </summary>
        public static string TagHelpQuestion {
            get {
                return ResourceManager.GetString("TagHelpQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The placement address for tags is invalid. This tag belongs to channel &apos;{0}&apos;..
        /// </summary>
        public static string TagTitleAddressError {
            get {
                return ResourceManager.GetString("TagTitleAddressError", resourceCulture);
            }
        }
    }
}
