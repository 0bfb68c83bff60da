/*
 * Manages a publisher's staff accounts, and every query is scoped by the publisher id, so users
 * and roles of other publishers are never read or changed here. Reads go straight to the EF Core
 * context and join user-role links with the publisher's roles to attach role names. Writes go
 * through the Identity user manager, which hashes passwords and keeps role links. Create and
 * Update wrap their steps in a database transaction and read the user back afterwards, so callers
 * get the stored state. Role changes and deletes also pass the user's email to the cached token
 * user manager. Two-factor setup stores a fresh Base32 secret on the user, returns it as a PNG QR
 * code, and later checks authenticator pins against that secret.
 */
using FluentValidation;
using Core.Contracts;
using Core.Exceptions;
using Core.Storage.EntityFrameworkCore.Http;
using Core.Contracts.Http;
using Core.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using OtpNet;
using System.Text.RegularExpressions;
using PublisherBackend.UserManagement.Identity;
using PublisherBackend.Storage;
using PublisherBackend.UserManagement.Extensions;
using PublisherBackend.UserManagement.User.Models;
using PublisherBackend.UserManagement.User.Requests;
using PublisherBackend.TokenManagement;
using QRCoder;

namespace PublisherBackend.UserManagement.User
{
    public class UsersManager : IUsersManager
    {
        /// <summary>
        /// Key URI for authenticator apps: {0} is the publisher name, {1} the user name and {2} the
        /// Base32 secret, so publisher "Pub" and user "ann" give the label "Pub_ann".
        /// </summary>
        private const string QrTextFor2FATemplate = "otpauth://totp/{0}_{1}?secret={2}";

        private readonly IValidator<CreateUserRequest> _createRequestValidator;
        private readonly PublisherBackendDbContext _dbContext;
        private readonly ICachedTokenUserManager _tokenUserCacheManager;
        private readonly IValidator<UpdateUserRequest> _updateRequestValidator;
        private readonly GalnoToUserManager _userManager;

        public UsersManager(
            PublisherBackendDbContext dbContext,
            GalnoToUserManager userManager,
            ICachedTokenUserManager tokenUserCacheManager,
            IValidator<CreateUserRequest> createRequestValidator,
            IValidator<UpdateUserRequest> updateRequestValidator)
        {
            _dbContext = dbContext;
            _userManager = userManager;
            _tokenUserCacheManager = tokenUserCacheManager;
            _createRequestValidator = createRequestValidator;
            _updateRequestValidator = updateRequestValidator;
        }
        
        /// <summary>
        /// Filters combine with AND, and blank filters are ignored. Name matches case-insensitively
        /// anywhere in the name, so "ann" finds "Joanne". Email matches only as a case-insensitive
        /// prefix, so "jo" finds "john.doe" but not "ajo".
        /// </summary>
        public async Task<IPageableReadOnlyCollection<UserInfo>> Get(
            GetUsersPageRequest request, Guid publisherId, CancellationToken ct)
        {
            var query = _dbContext.Users.Where(x => x.PublisherId == publisherId).AsQueryable();

            if (!string.IsNullOrWhiteSpace(request.Name))
                query = query.Where(o => EF.Functions.ILike(o.Name, $"%{request.Name}%"));

            if (!string.IsNullOrWhiteSpace(request.Email))
                query = query.Where(o => EF.Functions.ILike(o.Email, $"{request.Email}%"));

            // The role filter runs as its own query first and collects the ids of users who hold
            // any requested role name among this publisher's roles. Asking for Admin and Editor
            // keeps a user who has only Admin. A user with both roles appears twice in the list,
            // which Contains tolerates.
            if (request.Roles.NotEmpty())
            {
                var usersWithRequestsRoles = await _dbContext.UserRoles
                    .Join(_dbContext.Roles.Where(x => x.PublisherId == publisherId), userRole => userRole.RoleId, role => role.Id,
                        (userRole, role) => new {userRole.UserId, role.Id, role.Name})
                    .Where(o => request.Roles!.Contains(o.Name))
                    .Select(o => o.UserId)
                    .ToListAsync(ct);
                query = query.Where(o => usersWithRequestsRoles.Contains(o.Id));
            }

            // Sorting and paging run in the database, and TotalCount counts all matching users,
            // not only this page.
            var data = await query.SortWithOptions(request).ToPageableReadOnlyCollectionAsync(request, ct);

            // Roles are fetched in one query for this page's users only, then grouped in memory
            // per user, so a user with no roles gets an empty array.
            var usersIds = data.Items.Select(o => o.Id).ToArray();
            var userRoles = await _dbContext.UserRoles
                .Join(_dbContext.Roles.Where(x => x.PublisherId == publisherId), userRole => userRole.RoleId, role => role.Id,
                    (userRole, role) => new {userRole.UserId, role.Id, role.Name})
                .Where(o => usersIds.Contains(o.UserId))
                .ToListAsync(ct);

            return new PageableReadOnlyCollection<UserInfo>(
                data.TotalCount,
                data.Items.Select(user =>
                    UserInfoMapper.Map(
                        user,
                        userRoles.Where(r => r.UserId == user.Id).Select(r => r.Name).ToArray())
                )
            );
        }

        public async Task<UserInfo> Get(Guid userId, Guid publisherId, CancellationToken ct = default)
        {
            // Both the id and the publisher must match, so an id that belongs to another publisher
            // also ends in NotFoundException.
            var user = await _dbContext.Users
                .FirstOrDefaultAsync(o => o.Id == userId && o.PublisherId == publisherId, ct);

            if (user is null)
                throw new NotFoundException();
            
            // Only roles that belong to this publisher are joined, so a link to a foreign role is
            // not reported.
            var roles = await _dbContext.UserRoles
                .Join(_dbContext.Roles.Where(x => x.PublisherId == publisherId), userRole => userRole.RoleId, role => role.Id,
                    (userRole, role) => new {userRole.UserId, role.Id, role.Name}).Where(o => o.UserId == user.Id)
                .Select(o => o.Name).ToListAsync(ct);

            return UserInfoMapper.Map(user, roles.ToArray());
        }
        
        public async Task<UserInfo> Get(string userName, Guid publisherId, CancellationToken ct = default)
        {
            // The whole name is compared case-insensitively with ILike, so "ANN" finds "ann", and
            // "%", "_" and "\" are escaped to match only themselves. When no user matches,
            // FirstOrDefaultAsync yields Guid.Empty, and the lookup by id then throws
            // NotFoundException unless a row has that id.
            var userId = await _dbContext.Users
                .Where(o => EF.Functions.ILike(o.UserName!, Regex.Replace(userName, @"[\\%_]", @"\$0"), @"\") && o.PublisherId == publisherId)
                .Select(o => o.Id)
                .FirstOrDefaultAsync(ct);
            return await Get(userId, publisherId, ct);
        }

        /// <summary>
        /// Uses the same filters as the paged Get but projects to id and name in the database, so
        /// no role query runs for the results.
        /// </summary>
        public async Task<IPageableReadOnlyCollection<IdName>> GetSuggest(GetUsersPageRequest request,
            Guid publisherId, CancellationToken ct = default)
        {
            var query = _dbContext.Users.Where(x => x.PublisherId == publisherId).AsQueryable();
            
            if (!string.IsNullOrWhiteSpace(request.Name))
                query = query.Where(o => EF.Functions.ILike(o.Name, $"%{request.Name}%"));

            if (!string.IsNullOrWhiteSpace(request.Email))
                query = query.Where(o => EF.Functions.ILike(o.Email, $"{request.Email}%"));
            
            if (request.Roles.NotEmpty())
            {
                var usersWithRequestsRoles = await _dbContext.UserRoles
                    .Join(_dbContext.Roles.Where(x => x.PublisherId == publisherId), userRole => userRole.RoleId, role => role.Id,
                        (userRole, role) => new {userRole.UserId, role.Id, role.Name})
                    .Where(o => request.Roles!.Contains(o.Name))
                    .Select(o => o.UserId)
                    .ToListAsync(ct);
                query = query.Where(o => usersWithRequestsRoles.Contains(o.Id));
            }
            
            var data = await query.SortWithOptions(request).Select(o => new IdName { Id = o.Id, Name = o.Name })
                .ToPageableReadOnlyCollectionAsync(request, ct);
            
            return new PageableReadOnlyCollection<IdName>(data.TotalCount, data.Items);
        }

        public async Task<UserInfo> Create(CreateUserRequest request, Guid publisherId)
        {
            // Validation runs before the transaction opens, so an invalid request touches no data
            // and surfaces as FluentValidation's ValidationException.
            await _createRequestValidator.ValidateAndThrowAsync(request);

            // await using disposes the transaction when the method exits, so if anything throws
            // before CommitAsync, the user and its role links are rolled back together.
            await using var transaction = await _dbContext.Database.BeginTransactionAsync();
            
            // The email doubles as the user name, which is why a DuplicateUserName error from
            // Identity is reported against the email field.
            var newUser = new Storage.Models.User
            {
                UserName = request.Email,
                Name = request.Name,
                Email = request.Email,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                PublisherId = publisherId
            };

            var result = await _userManager.CreateAsync(newUser, request.Password);

            if (!result.Succeeded)
            {
                // Identity error codes become single validation failures: a duplicate name becomes
                // email "duplicate", a too-short password becomes password "invalid", and anything
                // else becomes "@" "invalid". If both a duplicate name and a short password occur,
                // the duplicate is reported.
                if (result.Errors.Any(o => o.Code == "DuplicateUserName"))
                    throw new ValidationException(new []{new FluentValidation.Results.ValidationFailure("email", "duplicate")});
                if (result.Errors.Any(o => o.Code == "PasswordTooShort"))
                    throw new ValidationException(new []{new FluentValidation.Results.ValidationFailure("password", "invalid")});
                
                throw new ValidationException(new []{new FluentValidation.Results.ValidationFailure("@", "invalid")});
            }

            // Null roles skip role assignment. A failed assignment throws before the commit, so
            // the user is rolled back too.
            if (request.Roles != null && !(await _userManager.AddToRolesAsync(newUser, request.Roles)).Succeeded)
                throw new ValidationException(new []{new FluentValidation.Results.ValidationFailure("@", "invalid")});

            await transaction.CommitAsync();
            
            // The user is read back after commit, so the returned roles are the stored ones.
            return await Get(newUser.Id, publisherId);
        }

        public async Task<UserInfo> Update(Guid userId, UpdateUserRequest request, Guid publisherId)
        {
            await _updateRequestValidator.ValidateAndThrowAsync(request);
            
            await using var transaction = await _dbContext.Database.BeginTransactionAsync();
            
            var user = await _dbContext.Users.FirstOrDefaultAsync(o => o.Id == userId && o.PublisherId == publisherId);

            if (user is null)
                throw new NotFoundException();

            // A blank field means leave it unchanged, so a partial request only touches the fields
            // it fills.
            if (!string.IsNullOrWhiteSpace(request.Name))
            {
                user.Name = request.Name;
                await _userManager.UpdateNormalizedUserNameAsync(user);
            }

            if (!string.IsNullOrWhiteSpace(request.Email))
            {
                user.Email = request.Email;
                user.UserName = request.Email;
                // After Email and the user name that doubles it change, the normalized copies used
                // for Identity lookups are recomputed to match.
                await _userManager.UpdateNormalizedEmailAsync(user);
                await _userManager.UpdateNormalizedUserNameAsync(user);
            }
            
            // The password is hashed with the manager's own hasher, so sign-in verification uses
            // the same format, and SaveChangesAsync below persists the hash.
            if (!string.IsNullOrWhiteSpace(request.Password))
                user.PasswordHash = _userManager.PasswordHasher.HashPassword(user, request.Password);

            // Roles has three meanings: null leaves roles alone, an empty array removes every
            // role, and a non-empty array becomes the exact new set.
            if (request.Roles?.Length > 0)
            {
                var currentRoles = await _userManager.GetRolesAsync(user);
                
                // A full outer join on role name gives the diff. With current [Admin, Viewer] and
                // requested [Viewer, Editor], Admin is removed, Editor is added and Viewer is
                // untouched.
                foreach (var joinResult in currentRoles.FullOuterJoin(request.Roles,
                             current => current,
                             requested => requested,
                             (current, requested, _) => (current, requested)))
                {
                    if (joinResult.current is not null && joinResult.requested is null)
                        await _userManager.RemoveFromRoleAsync(user, joinResult.current);
                    
                    else if (joinResult.current is null && joinResult.requested is not null)
                        await _userManager.AddToRoleAsync(user, joinResult.requested);
                }

                // Roles are re-read after the changes and passed, with the user's email, to the
                // token cache manager, so cached access is checked against the new role set.
                var remainingRoles = await _userManager.GetRolesAsync(user);

                await _tokenUserCacheManager.RemoveUserFromAllowedCacheIfNotInRoles(user.Email, remainingRoles);
            }
            
            else if (request.Roles?.Length == 0)
            {
                var currentRoles = await _userManager.GetRolesAsync(user);
                await _userManager.RemoveFromRolesAsync(user, currentRoles);
                await _tokenUserCacheManager.RemoveUserFromAllowedCacheIfNotInRoles(user.Email, await _userManager.GetRolesAsync(user));
            }
            
            // UpdatedAt is stamped on every call, even when the request changed nothing. The
            // commit follows the save, so all changes land together.
            user.UpdatedAt = DateTime.UtcNow;
            await _dbContext.SaveChangesAsync();
            
            await transaction.CommitAsync();

            return await Get(userId, publisherId);
        }

        public async Task Delete(Guid userId, Guid publisherId)
        {
            var user = await _dbContext.Users.FirstOrDefaultAsync(o => o.Id == userId && o.PublisherId == publisherId);
            
            if (user is null)
                throw new NotFoundException();

            // The email comes from the entity loaded above, which stays in memory after deletion,
            // so the cached access can still be cleared by it.
            await _userManager.DeleteAsync(user);

            await _tokenUserCacheManager.RemoveUserFromAllowedCache(user.Email);
        }
        
        public async Task<UserInfo> AddRolesToUser(Guid userId, IEnumerable<string> roles, Guid publisherId)
        {
            var user = await _dbContext.Users.FirstOrDefaultAsync(o => o.Id == userId && o.PublisherId == publisherId);
            
            if (user is null)
                throw new NotFoundException();

            // The roles are materialized once, so the existence check and the add see the same
            // names and the source is not enumerated twice.
            var rolesArray = roles.ToArray();
            
            // Every name must already exist as a role of this publisher. Otherwise a
            // ValidationException with an "@" failure is thrown and nothing is added.
            if (!await _dbContext.Roles.Where(x => x.PublisherId == publisherId).EnsureRolesExists(rolesArray))
                throw new ValidationException(new []{new FluentValidation.Results.ValidationFailure("@", "invalid")});
            
            await _userManager.AddToRolesAsync(user, rolesArray);

            return await Get(userId, publisherId);
        }
        
        public async Task<UserInfo> RemoveRolesFromUser(Guid userId, IEnumerable<string> roles, Guid publisherId)
        {
            var user = await _dbContext.Users.FirstOrDefaultAsync(o => o.Id == userId && o.PublisherId == publisherId);
            
            if (user is null)
                throw new NotFoundException();
            
            await _userManager.RemoveFromRolesAsync(user, roles);

            // As in Update, the roles left after removal go to the token cache manager with the
            // user's email.
            var remainingRoles = await _userManager.GetRolesAsync(user);
            
            await _tokenUserCacheManager.RemoveUserFromAllowedCacheIfNotInRoles(user.Email, remainingRoles);

            return await Get(userId, publisherId);
        }

        public async Task<byte[]> GenerateQrFor2FAAsync(Guid publisherId, string userName, string publisherName, CancellationToken ct)
        {
            // Unlike Get by name, this lookup matches the user name with plain equality, not
            // ILike.
            var user = await _dbContext.Users.FirstOrDefaultAsync(x => x.PublisherId == publisherId && x.UserName == userName, ct);
            if (user is null)
                throw new NotFoundException();
            // 20 random bytes (160 bits) encode to a 32-character Base32 secret. Each call
            // replaces the stored secret, so an authenticator set up from an earlier QR code stops
            // producing valid pins.
            var key = KeyGeneration.GenerateRandomKey(20);
            var base32Secret = Base32Encoding.ToString(key);
            user.SecretCodeFor2FA = base32Secret;
            // The secret is saved before the image is built, so pins are checked against it as
            // soon as the QR code is returned.
            await _dbContext.SaveChangesAsync(ct);
            var qrText = string.Format(QrTextFor2FATemplate, publisherName, userName, base32Secret);
            // The code uses error correction level Q, and GetGraphic(20) draws each module as 20
            // pixels and returns PNG bytes. The using blocks dispose the generator and the code
            // data once the bytes exist.
            using (var qrGenerator = new QRCodeGenerator())
            using (var data = qrGenerator.CreateQrCode(qrText, QRCodeGenerator.ECCLevel.Q))
            using (var code = new PngByteQRCode(data))
                return code.GetGraphic(20);
        }

        public async Task<bool> CheckIfPinFor2FAIsValidAsync(Guid publisherId, string userName, string pin, CancellationToken ct)
        {
            var user = await _dbContext.Users.FirstOrDefaultAsync(x => x.PublisherId == publisherId && x.UserName == userName, ct);
            if (user is null)
                throw new NotFoundException();
            // The stored Base32 secret is decoded back to the key bytes. Totp then uses the
            // library defaults of 30-second steps and six digits, VerifyTotp checks the pin
            // against the current time window, and the matched step is discarded.
            var totp = new Totp(Base32Encoding.ToBytes(user.SecretCodeFor2FA));
            return totp.VerifyTotp(pin, out _);
        }

        public async Task<bool> CheckIfUserHasSecretCodeFor2FAAsync(Guid publisherId, string userName, CancellationToken ct)
        {
            var user = await _dbContext.Users.FirstOrDefaultAsync(x => x.PublisherId == publisherId && x.UserName == userName, ct);
            if (user is null)
                throw new NotFoundException();
            // Returns true once GenerateQrFor2FAAsync has stored a secret for this user.
            return user.SecretCodeFor2FA is not null;
        }
    }
}
