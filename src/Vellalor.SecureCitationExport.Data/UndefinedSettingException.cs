/*
 * Signals a setting that is absent or empty in App Settings. VariableName keeps the setting's name
 * for handlers, and the second constructor also keeps the underlying cause.
 */
namespace Vellalor.SecureCitationExport.Data
{
    public class UndefinedSettingException : Exception
    {
        public string VariableName { get; }

        public UndefinedSettingException(string variableName) : base(variableName + " is not defined in App Settings or its value is empty")
        {
            VariableName = variableName;
        }

        public UndefinedSettingException(string variableName, Exception innerException) : base(variableName + " is not defined in App Settings or its value is empty", innerException)
        {
            VariableName = variableName;
        }
    }
}
