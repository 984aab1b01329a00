/*
 * Creates cloud browser forms, and the assembler binds it to CloudBrowserFormFactory.
 */
namespace SolroZo.Outlook.UI.Interfaces
{
	public interface ICloudBrowserFormFactory
	{
		ICloudBrowserForm Create();
	}
}
