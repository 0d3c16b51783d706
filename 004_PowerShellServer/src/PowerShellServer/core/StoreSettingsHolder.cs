/*
 * Wraps KeySelectorForm as a get/set holder for a Certificate: the constructor applies the given
 * certificate to the form's selection, and GetStore reads the current selection back.
 */
#region Using Directives

using System.Security.Cryptography.X509Certificates;
using System.Management.Automation;

#endregion

namespace PowerShellServer.core
{
    class StoreSettingsHolder : KeySelectorForm
    {
        public StoreSettingsHolder(Certificate certificate)
            : base(true)
        {
            SetStore(certificate);
        }

        public Certificate GetStore()
        {
            return ReadSelectedCertificate();
        }

        public void SetStore(Certificate certificate)
        {
            ApplySelectedCertificate(certificate);
        }
    }
}
