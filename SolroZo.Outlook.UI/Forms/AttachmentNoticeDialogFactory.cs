/*
 * Creates attachment notice dialogs, handing each new AttachmentNoticeDialog the registry given to
 * the constructor, so all dialogs from one factory share it.
 */
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.UI.Forms
{
    public class AttachmentNoticeDialogFactory : IAttachmentNoticeDialogFactory
    {
        private readonly IRegistry _registry;

        public AttachmentNoticeDialogFactory(IRegistry registry)
        {
            _registry = registry;
        }

        public IAttachmentNoticeDialog Create()
        {
            return new AttachmentNoticeDialog(_registry);
        }
    }
}
