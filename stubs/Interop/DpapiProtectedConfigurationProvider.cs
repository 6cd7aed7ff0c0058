// Stand-in for the .NET Framework's DPAPI protected-configuration provider ("DataProtectionConfigurationProvider",
// which EncryptionHelper.ProtectSection uses): Mono ships that provider unimplemented. This one encrypts a
// configuration section for the current user with ProtectedData, which Mono does implement. It is mapped to
// that provider name only in the tests' configuration (tests/.../app.config), never in the add-in's.
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Lannolia.Stubs.Interop
{
    public class DpapiProtectedConfigurationProvider : ProtectedConfigurationProvider
    {
        public override XmlNode Encrypt(XmlNode node)
        {
            var cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(node.OuterXml), null, DataProtectionScope.CurrentUser);
            var document = new XmlDocument();
            document.LoadXml("<EncryptedData><CipherData><CipherValue>" + Convert.ToBase64String(cipher) + "</CipherValue></CipherData></EncryptedData>");
            return document.DocumentElement;
        }

        public override XmlNode Decrypt(XmlNode encryptedNode)
        {
            var plain = ProtectedData.Unprotect(Convert.FromBase64String(encryptedNode.InnerText), null, DataProtectionScope.CurrentUser);
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(Encoding.UTF8.GetString(plain));
            return document.DocumentElement;
        }
    }
}
