using BrataLio.Xbox.ServiceAccess.Helpers;

namespace BrataLio.Xbox.ServiceAccess
{
}
