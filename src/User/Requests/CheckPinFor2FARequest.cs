/*
 * Carries the PIN a user submits for a two-factor check.
 */
namespace PublisherBackend.UserManagement.User.Requests;

public class CheckPinFor2FARequest
{
    public string Pin { get; set; }
}
