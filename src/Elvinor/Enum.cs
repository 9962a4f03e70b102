/*
 * Turns enum values into display text and flag lists. GetFlagList splits a [Flags] value into its
 * defined members, testing the larger values first, and returns any other enum as a one-element
 * array. GetDescription joins the Description attributes of those members with ", ", and falls
 * back to ToString when none has a Description attribute. GetIsSetFlag tests one flag, and
 * ToUInt64 widens every underlying integer type to ulong so that these bit tests work.
 * EnumDescription is marked Obsolete with error set to true, so any call to it fails to compile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Elvinor
{
	/// <summary>
	/// Enum型クラスの拡張
	/// </summary>
	public static class EnumUtility
	{
		/// <summary>
		/// Description属性を取得
		/// </summary>
		/// <param name="value">Description属性を探したいEnum型</param>
		/// <returns>Description属性の文章</returns>
		public static string GetDescription( this Enum value )
		{
			// GetFlagList returns the largest value first, and each description is inserted at
			// position 0, so the text comes out in ascending order. Example: for A=1, C=4 with
			// value 5, the list is [C, A] and the text is "A's description, C's description".
			StringBuilder stringBuilder = new StringBuilder();

			bool isFirst = true;

			foreach ( Enum bitValue in value.GetFlagList() )
			{
				// For a value that has no name, ToString returns digits, so GetField finds no
				// field.
				FieldInfo fieldInfo = bitValue.GetType().GetField( bitValue.ToString() );

				// 定義されていない値にはフィールドがない
				if ( fieldInfo == null )
				{
					continue;
				}

				DescriptionAttribute[] descriptions = ( DescriptionAttribute[] )fieldInfo.GetCustomAttributes( typeof( DescriptionAttribute ), false );

				if ( descriptions.Length > 0 )
				{
					// 既に取ってたら、先頭に', 'の文字列を差し込む
					if ( isFirst == false )
					{
						stringBuilder.Insert( 0, ", " );
					}

					stringBuilder.Insert( 0, descriptions[0].Description );
					isFirst = false;
				}
			}

			if ( stringBuilder.Length > 0 )
			{
				return stringBuilder.ToString();
			}

			// This fallback covers values that have no Description attribute and a [Flags] zero
			// with no zero member, which gives an empty list.
			return value.ToString();
		}

		private static ulong ToUInt64( object value )
		{
			// Enum.ToUInt64は型キャストでエラーが起こるので分岐してキャスト変更する
			switch ( Convert.GetTypeCode( value ) )
			{
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:

					// Signed values go through Int64 and an unchecked cast, so negative values
					// sign-extend. Example: -1 becomes 0xFFFFFFFFFFFFFFFF. Calling
					// Convert.ToUInt64 directly would overflow on a negative value.
					return (ulong)Convert.ToInt64( value );

				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:

					return Convert.ToUInt64( value );

				default:

					throw new ArgumentException();
			}
		}

		/// <summary>
		/// Flagsフラグが定義されていたら、そのEnum内の定義値に対してビット演算をし、
		/// 値に該当するEnumをすべて取り出す
		/// </summary>
		/// <param name="value">取り出すEnumデータ</param>
		/// <returns>分解したEnum群</returns>
		public static Enum[] GetFlagList( this Enum value )
		{
			Type type = value.GetType();

			// もしFlagsが定義されてなかったらそのままリターン
			if ( type.IsDefined( typeof( FlagsAttribute ), false ) == true )
			{
				// Remaining bits. Each matched member is subtracted, so the loop ends at zero when
				// the members cover the value.
				ulong bit = ToUInt64( value );

				// TypeCodeに型キャストされた値でキーバリュー型を作る
				Dictionary<Enum, ulong> dictionary = new Dictionary<Enum, ulong>();

				// 同じ値に名前が2つあっても、値ごとに1つだけ入れる
				foreach ( Enum enumerateValue in Enum.GetValues( type ) )
				{
					// Example with None=0, A=1, B=2, AB=3, C=4 and value 3: C fails, AB matches
					// and bit becomes 0, then B and A fail. The result is [AB], so a composite
					// member is chosen over its parts.
					dictionary[enumerateValue] = ToUInt64( enumerateValue );
				}

				// 一応入れ物を生成しておく
				Enum[] keys = dictionary.Keys.ToArray();
				ulong[] values = dictionary.Values.ToArray();

				// 一番大きい値から取り出していく
				int index = dictionary.Count - 1;

				List<Enum> enums = new List<Enum>();

				ulong defaultValueBit = bit;

				while ( index >= 0 )
				{
					// Noneは打ち切りで処理したいので止めるようにする
					if ( index == 0 && values[index] == 0x0000 )
					{
						break;
					}

					// 一応 and 演算
					if ( ( bit & values[index] ) == values[index] )
					{
						// 今回該当した分ビットをマイナスしておきます
						bit -= values[index];

						// 値に対応する enum をひとまず代入
						enums.Add( keys[index] );
					}

					// index-=1 してwhile を続けるかの判定
					--index;
				}

				// ビットが残ってたら問題あり
				if ( bit != 0 )
				{
					// Bits that no member covers leave the matched members as the result. The
					// unmatched bits are dropped.
					return enums.ToArray();
				}
				else
				{
					// 元の値が0の場合は、先頭の定義値が0ならそれを返し、
					// そうでなければ空配列を返す
					if ( defaultValueBit == 0 )
					{
						if ( values[0] == 0x0000 )
						{
							return new Enum[] { keys[0] };
						}
						else
						{
							return new Enum[0];
						}
					}
					else
					{
						return enums.ToArray();
					}
				}
			}

			return new Enum[] { value };
		}

		/// <summary>
		/// Flagの判定を行う
		/// Enumクラスのエミュレート用
		/// </summary>
		public static bool GetIsSetFlag( this Enum value, Enum flag )
		{
			if ( value.GetType().IsDefined( typeof( FlagsAttribute ), false ) == true )
			{
				ulong flagBit = ToUInt64( flag );

				return ( ( ToUInt64( value ) & flagBit ) == flagBit );
			}

			// Without [Flags] this is plain equality. With [Flags], a flag of 0 always counts as
			// set, because x & 0 == 0.
			return value.Equals( flag );
		}
	}

	/// <summary>
	/// EnumUtilityクラスを使用（撤回クラス）
	/// </summary>
	[Obsolete( "Elvinor.EnumUtilityクラスを使用してください。", true )]
	public static class EnumDescription
	{
		/// <summary>
		/// 撤回メソッド
		/// EnumUtility.GetDescriptionを使用
		/// </summary>
		[Obsolete( "Elvinor.EnumUtility.GetDescriptionメソッドを使用してください。", true )]
		public static string GetDescription( Enum value )
		{
			return EnumUtility.GetDescription( value );
		}

		/// <summary>
		/// 撤回メソッド
		/// EnumUtility.GetFlagListを使ってください
		/// </summary>
		[Obsolete( "Elvinor.EnumUtility.GetFlagListメソッドを使用してください。", true )]
		public static Enum[] GetFlagList( Enum value )
		{
			return EnumUtility.GetFlagList( value );
		}
	}
}
