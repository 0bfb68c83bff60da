/*
 * Tests of two-factor setup: the QR code and its stored secret, PIN checks against that secret,
 * and clearing it with the DeleteSecretCode command sent through MediatR.
 */
using MediatR;
using OtpNet;
using PublisherBackend.UserManagement.Contracts.SecretCodeFor2FA.DeleteSecretCode;

namespace PublisherBackend.UserManagement.Tests;

public class TwoFactorTests : DatabaseTest
{
    [Fact]
    public async Task QrCodeIsPngAndEachCallStoresANewSecret()
    {
        var user = await CreateUser("Ann");

        // The e-mail is passed as the user name, matching how users are created.
        var png = await Users.GenerateQrFor2FAAsync(PublisherId, Email("Ann"), "Pub", default);
        // Stored reads past the change tracker, so this is the secret as saved, not a tracked
        // copy.
        var firstSecret = (await Stored(user.Id)).SecretCodeFor2FA;
        await Users.GenerateQrFor2FAAsync(PublisherId, Email("Ann"), "Pub", default);

        // A PNG file starts with byte 0x89 followed by the letters P, N and G.
        Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], png[..4]);
        Assert.NotNull(firstSecret);
        // The second call stores a new secret, so a QR code issued earlier no longer matches.
        Assert.NotEqual(firstSecret, (await Stored(user.Id)).SecretCodeFor2FA);
    }

    [Fact]
    public async Task PinIsValidOnlyWhenComputedFromTheStoredSecret()
    {
        var user = await CreateUser("Ann");
        await Users.GenerateQrFor2FAAsync(PublisherId, Email("Ann"), "Pub", default);
        // The stored secret is Base32; OtpNet's defaults give a 6-digit code for the current
        // 30-second step.
        var pin = new Totp(Base32Encoding.ToBytes((await Stored(user.Id)).SecretCodeFor2FA)).ComputeTotp();
        // Only the last digit changes, raised by one and wrapping 9 to 0: "123459" becomes
        // "123450".
        var otherPin = pin[..5] + (char)('0' + (pin[5] - '0' + 1) % 10);

        Assert.True(await Users.CheckIfPinFor2FAIsValidAsync(PublisherId, Email("Ann"), pin, default));
        Assert.False(await Users.CheckIfPinFor2FAIsValidAsync(PublisherId, Email("Ann"), otherPin, default));
    }

    [Fact]
    public async Task HasSecretFollowsQrSetupAndDeleteSecretCode()
    {
        var user = await CreateUser("Ann");
        Assert.False(await Users.CheckIfUserHasSecretCodeFor2FAAsync(PublisherId, Email("Ann"), default));

        await Users.GenerateQrFor2FAAsync(PublisherId, Email("Ann"), "Pub", default);
        Assert.True(await Users.CheckIfUserHasSecretCodeFor2FAAsync(PublisherId, Email("Ann"), default));

        // The command carries the user name as its second field, and the e-mail is passed there.
        await Get<IMediator>().Send(new Command(PublisherId, Email("Ann")));
        Assert.False(await Users.CheckIfUserHasSecretCodeFor2FAAsync(PublisherId, Email("Ann"), default));
        // The column itself is cleared, not just reported as absent.
        Assert.Null((await Stored(user.Id)).SecretCodeFor2FA);
    }
}
