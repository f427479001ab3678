// Stand-in for the BouncyCastle types (Org.BouncyCastle.*) that the interface files in src/Org
// name: empty declarations so those files compile. No cryptography is done with them.
namespace Org.BouncyCastle.Math
{
    public class BigInteger { }
}

namespace Org.BouncyCastle.Math.EC
{
    public abstract class ECPoint { }
}

namespace Org.BouncyCastle.Asn1
{
    public abstract class Asn1OctetString { }
    public class DerObjectIdentifier { }
}

namespace Org.BouncyCastle.Asn1.X509
{
    public class X509CertificateStructure { }
}

namespace Org.BouncyCastle.Utilities.Collections
{
    public interface ISet { }
}

namespace Org.BouncyCastle.Utilities.IO.Pem
{
    public class PemObject { }
}

namespace Org.BouncyCastle.Security
{
    public class SecureRandom { }
}

namespace Org.BouncyCastle.Crypto
{
    public abstract class AsymmetricKeyParameter { }
}

namespace Org.BouncyCastle.Crypto.Tls
{
    public class Certificate { }
    public class CertificateRequest { }
    public interface TlsContext { }
    public interface TlsCipher { }
    public class SignatureAndHashAlgorithm { }
    public sealed class SessionParameters { }
}
