/*
 * Creates new share settings with both flags false and both optional limits null.
 */
namespace SolroZo.Outlook.Service.Representation
{
    internal class NodeShareSettingsFactory : INodeShareSettingsFactory
    {
        public INodeShareSettings Create()
        {
            return new NodeShareSettings();
        }
    }
}
