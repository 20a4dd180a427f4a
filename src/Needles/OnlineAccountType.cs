/*
 * Lists the kinds of online account, with fixed numeric values from 0 to 2.
 */
using Newtonsoft.Json;

namespace QBNeedles.Needles
{
    public enum OnlineAccountType
    {
        Personal = 0,
        Business = 1,
        Other = 2
    }
}
