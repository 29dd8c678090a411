/*
 * Byte-sized enums describe filter rules: what a rule matches, value comparisons, flag states, how
 * conditions combine, traffic direction and the resulting action.
 */
namespace IPFilterGUI
{
    enum FilterType : byte
    {
        IP4,
        ICQUIN,
        TCP,
        UDP,
        ICMP,
        Content,
        Speed
    }

    enum FilterValue : byte
    {
        Equal,
        NotEqual,
        GEqual,
        LEqual
    }

    enum FilterFlag : byte
    {
        Any,
        False,
        True
    }

    enum FilterMode : byte
    {
        And,
        Or
    }

    enum FilterDirection : byte
    {
        In,
        Out,
        InAndOut
    }

    enum FilterAction : byte
    {
        Drop,
        Pass,
        Next
    }

    /// <summary>
    /// Values are the standard protocol numbers carried in an IPv4 header.
    /// </summary>
    enum IPPROTOCOL : byte
    {
        ICMP = 1,
        TCP = 6,
        UDP = 17
    }
}
