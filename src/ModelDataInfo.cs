/*
 * Shadow drawing settings for a model; Default is the zero value, so no shadow and zero scale and
 * offset.
 */
using UnityEngine;

using OBTANEX.Lib;
using OBTANEX.Explore;

namespace OBTANEX {
namespace Data {
public struct ModelDataInfo
{
	public static ModelDataInfo	Default				= new ModelDataInfo( );
	public bool				IsShadow;				// 影を描くか
	public Vector2			ShadowScale;	// 影の大きさ
	public Vector2			ShadowOffset;	// 影の位置
} // struct

} // Data
} // OBTANEX
