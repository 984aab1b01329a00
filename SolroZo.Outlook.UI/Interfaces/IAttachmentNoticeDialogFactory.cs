/*
 * Creates attachment notice dialogs through an interface, and the assembler binds it to
 * AttachmentNoticeDialogFactory.
 */
namespace SolroZo.Outlook.UI.Interfaces
{
	public interface IAttachmentNoticeDialogFactory
	{
		IAttachmentNoticeDialog Create();
	}
}
