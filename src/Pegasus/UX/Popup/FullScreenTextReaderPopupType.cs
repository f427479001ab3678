/*
 * Which document a full-screen text reader popup shows: the terms, the privacy policy or the
 * credits.
 */
namespace Pegasus.UX.Popup
{
    public enum FullScreenTextReaderPopupType
    {
        TermsOfService,
        PrivacyPolicy,
        Credits
    }
}
