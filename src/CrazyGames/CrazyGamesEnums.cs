/*
 * Enums used with the CrazyGames SDK. They cover adblock detection, ad kinds, account, auth and
 * token responses, device kind, test users and the payment provider.
 */
namespace CrazyGames
{
    public enum AdblockStatus
    {
        /// <summary>
        /// Detecting is member 0 and therefore the default value.
        /// </summary>
        Detecting,
        Present,
        Missing,
    }

    public enum CrazyAdType
    {
        Midgame,
        Rewarded,
    }

    public enum CrazySettingsAccountAvailableResponse
    {
        Yes,
        No,
    }

    public enum CrazySettingsAuthPromptResponse
    {
        User1,
        User2,
        UserCancelled,
    }

    public enum CrazySettingsDeviceType
    {
        desktop,
        tablet,
        mobile,
    }

    public enum CrazySettingsGetTokenResponse
    {
        User1,
        User2,
        UserLoggedOut,
        ExpiredToken,
    }

    public enum CrazySettingsLinkAccountResponse
    {
        Yes,
        No,
        UserLoggedOut,
    }

    public enum CrazySettingsTestUser
    {
        User1,
        User2,
        UserLoggedOut,
    }

    public enum PaymentProvider
    {
        Xsolla,
    }
}
