/*
 * Platform account kinds, with explicit values starting at 1.
 */
namespace Brivatec.Sdk
{
    public enum AccountType
    {
        GameCenter = 1,
        GooglePlay = 2
    }
}
