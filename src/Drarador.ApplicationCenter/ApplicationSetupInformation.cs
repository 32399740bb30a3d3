/*
 * An immutable pair of a publishing file path and a license file path, both set only by the
 * constructor. The service hands it over via PushApplicationSetup and PopApplicationSetup.
 */
using System;

namespace Drarador.ApplicationCenter
{
    [Serializable]
    public sealed class ApplicationSetupInformation
    {
        private readonly string publishingFilePath, licenseFilePath;

        public ApplicationSetupInformation(string publishingFilePath, string licenseFilePath)
        {
            this.publishingFilePath = publishingFilePath;
            this.licenseFilePath = licenseFilePath;
        }

        public string PublishingFilePath
        {
            get { return publishingFilePath; }
        }

        public string LicenseFilePath
        {
            get { return licenseFilePath; }
        }
    }
}
