namespace Vellalor.SecureCitationExportAPI.Models;

/// <summary>
/// Thrown for a setting that is missing or empty; VariableName lets callers report which one.
/// </summary>
public class UndefinedSettingException : Exception
{
	// we have to create our own ctor's because we want to customize the message
	public UndefinedSettingException(string variableName) : base(
		$@"{variableName} is not defined in App Settings or its value is empty")
	{
		VariableName = variableName;
	}

	public UndefinedSettingException(string variableName, Exception innerException) : base(
		$@"{variableName} is not defined in App Settings or its value is empty",
		innerException)
	{
		VariableName = variableName;
	}

	public string VariableName { get; }
}
