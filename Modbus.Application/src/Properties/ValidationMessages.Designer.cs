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
    public class ValidationMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ValidationMessages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Modbus.Application.Properties.ValidationMessages", typeof(ValidationMessages).Assembly);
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
        ///   Ищет локализованную строку, похожую на The input is empty..
        /// </summary>
        public static string EmptyInput {
            get {
                return ResourceManager.GetString("EmptyInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid format..
        /// </summary>
        public static string InvalidFormat {
            get {
                return ResourceManager.GetString("InvalidFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The IP address entered is invalid..
        /// </summary>
        public static string InvalidIpAddress {
            get {
                return ResourceManager.GetString("InvalidIpAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The value is greater than the maximum..
        /// </summary>
        public static string InvalidMaxValue {
            get {
                return ResourceManager.GetString("InvalidMaxValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The value is less than the minimum..
        /// </summary>
        public static string InvalidMinValue {
            get {
                return ResourceManager.GetString("InvalidMinValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Not a valid parser..
        /// </summary>
        public static string InvalidParser {
            get {
                return ResourceManager.GetString("InvalidParser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The type entered is invalid..
        /// </summary>
        public static string InvalidType {
            get {
                return ResourceManager.GetString("InvalidType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The value entered is invalid..
        /// </summary>
        public static string InvalidValue {
            get {
                return ResourceManager.GetString("InvalidValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The address is empty.
        /// </summary>
        public static string IpAddressEmpty {
            get {
                return ResourceManager.GetString("IpAddressEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The address has an invalid format. Valid format: xxx.xxx.xxx.xxx.
        /// </summary>
        public static string IpAddressInvalidHelpText {
            get {
                return ResourceManager.GetString("IpAddressInvalidHelpText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The value is out of range. Please enter a valid number between {0} and {1}..
        /// </summary>
        public static string OutOfRange {
            get {
                return ResourceManager.GetString("OutOfRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Select a baudrate value..
        /// </summary>
        public static string SelectBaudrateValue {
            get {
                return ResourceManager.GetString("SelectBaudrateValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Select a data bits value..
        /// </summary>
        public static string SelectDataBitsValue {
            get {
                return ResourceManager.GetString("SelectDataBitsValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Select a parity value..
        /// </summary>
        public static string SelectParityValue {
            get {
                return ResourceManager.GetString("SelectParityValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Select a stop bits value..
        /// </summary>
        public static string SelectStopBitsValue {
            get {
                return ResourceManager.GetString("SelectStopBitsValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Select a transmission mode value..
        /// </summary>
        public static string SelectTransmissionModeValue {
            get {
                return ResourceManager.GetString("SelectTransmissionModeValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The address for placement of launch tags on the device. The default value is 0..
        /// </summary>
        public static string StartAddress {
            get {
                return ResourceManager.GetString("StartAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Start address not applied.
        /// </summary>
        public static string StartAddressNotApplied {
            get {
                return ResourceManager.GetString("StartAddressNotApplied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The mask is empty.
        /// </summary>
        public static string SubnetMaskEmpty {
            get {
                return ResourceManager.GetString("SubnetMaskEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The subnet mask entered is invalid..
        /// </summary>
        public static string SubnetMaskInvalid {
            get {
                return ResourceManager.GetString("SubnetMaskInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The address is invalid and cannot be resolved into a valid address..
        /// </summary>
        public static string TagAddressInvalid {
            get {
                return ResourceManager.GetString("TagAddressInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The address distance from the block start must be multiple of register size..
        /// </summary>
        public static string TagAddressNotAligned {
            get {
                return ResourceManager.GetString("TagAddressNotAligned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The value of parameter {0} is not selected..
        /// </summary>
        public static string ValueIsNotSelected {
            get {
                return ResourceManager.GetString("ValueIsNotSelected", resourceCulture);
            }
        }
    }
}
