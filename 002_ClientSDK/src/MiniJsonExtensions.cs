/*
 * Extension methods that forward to MiniJSON, so callers can write obj.toJson() or
 * json.hashtableFromJson() instead of calling the encoder directly.
 */
using System.Collections;
using System.Collections.Generic;

public static class MiniJsonExtensions
{
    public static string toJson( this Hashtable obj )
    {
        return MiniJSON.jsonEncode( obj );
    }


    public static string toJson( this Dictionary<string,object> obj )
    {
        return MiniJSON.jsonEncode( obj );
    }


    /// <summary>
    /// The as cast gives null when the top level of the JSON is not an array.
    /// </summary>
    public static ArrayList arrayListFromJson( this string json )
    {
        return MiniJSON.jsonDecode( json ) as ArrayList;
    }


    public static Hashtable hashtableFromJson( this string json )
    {
        return MiniJSON.jsonDecode( json ) as Hashtable;
    }
}
