/*
 * Maps an id to its promo code and checks entered codes against it.
 */
using System.Collections.Generic;

public static class PromoCodes
{
    static Dictionary<string, string> _map = new Dictionary<string, string> 
    { 
        { "heroes", "PROMO_CODE_PLACEHOLDER" },
    };

    public static string CodeForId( string id )
    {
        string code;
        if ( _map.TryGetValue( id, out code ) )
        {
            return code;
        }

        return null;
    }

    public static bool IsCodeForId( string id, string code )
    {
        var expected = CodeForId( id );
        // Both sides are lowercased, so ABC matches abc; an id with no code gives false.
        return expected != null && expected.ToLower() == code.ToLower();
    }
}
