/*
 * Maps the add-in's service interfaces to their concrete classes in the injection container. It
 * also registers one typed logger per consumer, so constructor parameters such as
 * ILogger<DefaultMailSearcher> can be filled when those classes are built.
 */
using SolroZo.Common.Abstractions;
using SolroZo.Common.Implementations;
using SolroZo.Injection;
using SolroZo.Outlook.AddIn.MailFinder;
using SolroZo.Outlook.AddIn.Utils;
using SolroZo.Outlook.UI.Forms;
using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.AddIn
{
    public class Assembler : IAssembler
    {
        public void RegisterDependencies(Container injector)
        {
            injector.RegisterType<IConfigurationProvider, AddInConfigurationProvider>();

            injector.RegisterType<ILogger<Connecter>, Logger<Connecter>>();
            injector.RegisterType<ILogger<DefaultDummyItemCleaner>, Logger<DefaultDummyItemCleaner>>();
            injector.RegisterType<ILogger<DefaultMailSearcher>, Logger<DefaultMailSearcher>>();

            // DefaultDummyItemCleaner's constructor asks for IMailSearcher, so the mapping on the
            // next line is needed before the cleaner can be built.
            injector.RegisterType<IDummyItemCleaner, DefaultDummyItemCleaner>();
            injector.RegisterType<IMailSearcher, DefaultMailSearcher>();
            injector.RegisterType<ISecureSharePermissionsWizardFactory, SecureSharePermissionsWizardFactory>();  
        }
    }
}
