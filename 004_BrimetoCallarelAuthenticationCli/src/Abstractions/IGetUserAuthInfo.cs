/*
 * A source of a user's profile and access token, looked up by user id and Windows user key.
 */
using System.Threading.Tasks;

namespace Brimeto.Callarel.Authentication.Abstractions;

public interface IGetUserAuthInfo
{
    Task<IUserAuthInfo> GetUserAuthInfoAsync(string userId, string windowsUserKey);
}
