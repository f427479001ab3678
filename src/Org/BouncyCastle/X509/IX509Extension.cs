/*
 * Gives access to a certificate's critical and non-critical extension OIDs, and to an extension's
 * value looked up by OID.
 */
using System;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities.Collections;

namespace Org.BouncyCastle.X509
{
    /// <summary>
    /// Public key certificate interface with extension friendly methods.
    /// </summary>
    public interface IX509Extension
    {
        ISet GetCriticalExtensionOids();

        ISet GetNonCriticalExtensionOids();

        /// <summary>
        /// Marked Obsolete; the DerObjectIdentifier overload below is the one to call.
        /// </summary>
        [Obsolete("Use version taking a DerObjectIdentifier instead")]
        Asn1OctetString GetExtensionValue(string oid);

        Asn1OctetString GetExtensionValue(DerObjectIdentifier oid);
    }
}
