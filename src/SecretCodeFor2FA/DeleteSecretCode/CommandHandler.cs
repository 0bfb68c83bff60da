/*
 * Clears a user's two-factor secret by finding the user by publisher id and user name, setting the
 * secret to null and saving.
 */
using PublisherBackend.UserManagement.Contracts.SecretCodeFor2FA.DeleteSecretCode;
using PublisherBackend.Storage;
using Core.Exceptions;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace PublisherBackend.UserManagement.SecretCodeFor2FA.DeleteSecretCode;

///	<exclude />
public class CommandHandler : AsyncRequestHandler<Command>
{
    private readonly PublisherBackendDbContext _dbContext;

    public CommandHandler(PublisherBackendDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    protected override async Task Handle(Command request, CancellationToken ct)
    {
        var user = await _dbContext.Users.FirstOrDefaultAsync(x => x.PublisherId == request.PublisherId && x.UserName == request.UserName, ct);

        if (user is null)
            throw new NotFoundException();
                
        // The change is made on a tracked entity, and only the SaveChangesAsync call below writes
        // it to the database.
        user.SecretCodeFor2FA = null;

        await _dbContext.SaveChangesAsync(ct);
    }
}
