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
    public class ExceptionMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ExceptionMessages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Modbus.Application.Properties.ExceptionMessages", typeof(ExceptionMessages).Assembly);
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
        ///   Ищет локализованную строку, похожую на The TagType is incompatible with the Address.
        /// </summary>
        public static string AddressNotValidForTagType {
            get {
                return ResourceManager.GetString("AddressNotValidForTagType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Channel with id {0} does not contain property &quot;{1}&quot;..
        /// </summary>
        public static string ChannelByIdMissingProperty {
            get {
                return ResourceManager.GetString("ChannelByIdMissingProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The channel must contain all necessary properties.
        /// </summary>
        public static string ChannelMissingProperty {
            get {
                return ResourceManager.GetString("ChannelMissingProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Channel controller was not found with id {0}.
        /// </summary>
        public static string ChannelNotFound {
            get {
                return ResourceManager.GetString("ChannelNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Channel with id {0} was not found in target.
        /// </summary>
        public static string ChannelNotFoundInTarget {
            get {
                return ResourceManager.GetString("ChannelNotFoundInTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Component with id {0} is not created.
        /// </summary>
        public static string ComponentIsNotCreated {
            get {
                return ResourceManager.GetString("ComponentIsNotCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Component with id {0} was not renamed.
        /// </summary>
        public static string ComponentIsNotRenamed {
            get {
                return ResourceManager.GetString("ComponentIsNotRenamed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The use of the following characters is prohibited in the component name: \\ / : * ? &quot; &lt; &gt; | =.
        /// </summary>
        public static string ComponentNameInvalidCharacter {
            get {
                return ResourceManager.GetString("ComponentNameInvalidCharacter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Name too long, maximum 225 characters allowed.
        /// </summary>
        public static string ComponentNameTooLong {
            get {
                return ResourceManager.GetString("ComponentNameTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Component with id {0} is not found.
        /// </summary>
        public static string ComponentNotFound {
            get {
                return ResourceManager.GetString("ComponentNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Controller for component with id {0} was not found in the available controllers collection..
        /// </summary>
        public static string ControllerNotFoundForComponent {
            get {
                return ResourceManager.GetString("ControllerNotFoundForComponent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Controller of type {0} is not found.
        /// </summary>
        public static string ControllerOfTypeNotFound {
            get {
                return ResourceManager.GetString("ControllerOfTypeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The path + component name should not exceed 255 characters..
        /// </summary>
        public static string FilePathTooLong {
            get {
                return ResourceManager.GetString("FilePathTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Component name cannot be empty.
        /// </summary>
        public static string InstanceNameCannotBeEmpty {
            get {
                return ResourceManager.GetString("InstanceNameCannotBeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The internal type enum was not found. Make sure controller was registered..
        /// </summary>
        public static string InternalTypeEnumMissing {
            get {
                return ResourceManager.GetString("InternalTypeEnumMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The internal type enum has wrong values. Make sure they follow docs..
        /// </summary>
        public static string InternalTypeEnumWrongValues {
            get {
                return ResourceManager.GetString("InternalTypeEnumWrongValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Found multiple internal type enums. Make sure only one is registered..
        /// </summary>
        public static string InternalTypeMultipleEnums {
            get {
                return ResourceManager.GetString("InternalTypeMultipleEnums", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The internal type enum has multiple values. Make sure they follow docs..
        /// </summary>
        public static string InternalTypeMultipleEnumValues {
            get {
                return ResourceManager.GetString("InternalTypeMultipleEnumValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The instance name is invalid.
        /// </summary>
        public static string InvalidInstanceName {
            get {
                return ResourceManager.GetString("InvalidInstanceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The property &quot;{0}&quot; is not supported by the channel..
        /// </summary>
        public static string InvalidPropertyForChannel {
            get {
                return ResourceManager.GetString("InvalidPropertyForChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The subnet mask prefix is invalid.
        /// </summary>
        public static string InvalidSubnetMaskPrefix {
            get {
                return ResourceManager.GetString("InvalidSubnetMaskPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Provided enum ({0}) does not contain minimum count launch tags with name {1}.
        /// </summary>
        public static string IternalTypesEnumValueNotFound {
            get {
                return ResourceManager.GetString("IternalTypesEnumValueNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Multiple channels were found in target.
        /// </summary>
        public static string MultipleChannelsFoundInTarget {
            get {
                return ResourceManager.GetString("MultipleChannelsFoundInTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на There are no free registers for placement by launch tags..
        /// </summary>
        public static string NotEnoughFreeRegistersForTags {
            get {
                return ResourceManager.GetString("NotEnoughFreeRegistersForTags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на There are not enough free registers to place launch tags starting from 0x{0} and ending at 0x{1}.
        /// </summary>
        public static string NotEnoughFreeRegistersForTagsInRange {
            get {
                return ResourceManager.GetString("NotEnoughFreeRegistersForTagsInRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Save component error.
        /// </summary>
        public static string SaveComponentError {
            get {
                return ResourceManager.GetString("SaveComponentError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Tag with id {0} was not found in target..
        /// </summary>
        public static string TagNotFound {
            get {
                return ResourceManager.GetString("TagNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The target component must contain at least 1 child channel..
        /// </summary>
        public static string TargetComponentMissingChannels {
            get {
                return ResourceManager.GetString("TargetComponentMissingChannels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на TargetError.
        /// </summary>
        public static string TargetError {
            get {
                return ResourceManager.GetString("TargetError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown tag data type.
        /// </summary>
        public static string UnknownTagDataType {
            get {
                return ResourceManager.GetString("UnknownTagDataType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Verify component error.
        /// </summary>
        public static string VerifyComponentAfterRollbackError {
            get {
                return ResourceManager.GetString("VerifyComponentAfterRollbackError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Verify component error; rollback complete.
        /// </summary>
        public static string VerifyComponentError {
            get {
                return ResourceManager.GetString("VerifyComponentError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на View model is not loaded. Try calling OpenAsync before..
        /// </summary>
        public static string ViewModelNotLoaded {
            get {
                return ResourceManager.GetString("ViewModelNotLoaded", resourceCulture);
            }
        }
    }
}
