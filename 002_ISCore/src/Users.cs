/*
 * A collection of User accounts, adding no members of its own.
 */
using IS.Helper;

namespace IS.Core
{
    public class Users : ThreadSafeCollection<User>
    {
    }
}
