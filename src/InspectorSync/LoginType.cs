/*
 * Distinguishes the sign-in methods an inspector account can use.
 */
namespace InspectorSync
{
    enum LoginType
    {
        MicrosoftAccount,
       ADFS
    }
}
