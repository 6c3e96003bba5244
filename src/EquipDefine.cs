/*
 * Parses one equipment definition from a comma-separated line into model, texture, attach point,
 * scale and effect key, and formats it back as text for logging.
 */
using System;
using System.Globalization;

using UnityEngine;

using OBTANEX.Explore;
using OBTANEX.Lib;

namespace OBTANEX
{
public struct EquipDefine
{
	public string			modelkey;
	public string			texturekey;
	public float			scale;
	public AG04Lib.Equip	attach;
	public string			efxkey;
	
	private static string _tracemsg = string.Empty;
	
	public override string ToString( )
	{
		return "{ modelkey:"+modelkey+" , texturekey:"+texturekey+" , scale:"+scale+" , attach:"+attach+" , efxkey:"+efxkey+"}";
	}
	
	/// <summary>
	/// Needs exactly five fields in the order model, texture, attach, scale, effect; any other
	/// count returns a value whose null modelkey marks the line as unusable. Example:
	/// "m,t,Foo,1.5,none" gives scale 1.5 and a null efxkey.
	/// </summary>
	public static EquipDefine read( string src )
	{
		string[] data = src.Split(",".ToCharArray());

		EquipDefine result;
		result = new EquipDefine();

		if( data.Length != 5 )
		{
			result.modelkey = null;
			return result;
		}
		
		result.modelkey		= data[0];
		result.texturekey	= data[1];
				
		string attach_str = data[2];
		// The name must match an enum member exactly, case included; an unknown name leaves attach
		// at the enum's default value.
		if( Enum.IsDefined(typeof(AG04Lib.Equip), attach_str) )
		{
			result.attach = (AG04Lib.Equip)Enum.Parse(typeof(AG04Lib.Equip), attach_str );
		}
		else
		{
			error( "attach["+attach_str+"] not supported. set default(none)");
		}
		
		// Invariant culture reads "1.5" the same on every system locale; text that is not a number
		// throws here.
		result.scale		= float.Parse (data[3], CultureInfo.InvariantCulture);
		result.efxkey		= data[4];
		if( result.efxkey == "none" ) { result.efxkey = null; }
		
		return result;
	} // func
	
	private static void error( string msg )
	{
	}
	
	private static void trace( string msg, bool addLine = true, bool dispConsole = false )
	{
	}
}

} // OBTANEX
