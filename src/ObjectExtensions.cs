/*
 * Builds a one-line dump of an object's public readable instance properties. It uses the runtime
 * type rather than T, formats each name and value with Format, joins them with Separator, and
 * writes null values as "null".
 */
using System.Reflection;
using System.Linq;

/// <summary>Object拡張メソッドクラス</summary>
public static class ObjectExtensions
{
	/// <summary>プロパティ情報を返す</summary>
	/// <typeparam name="T">オブジェクト型</typeparam>
	/// <param name="Separator">分割文字</param>
	/// <param name="Format">整形文字列</param>
    public static string ToStringProperties<T> (this T obj, string Separator = ",", string Format = "{0}={1}")
    {
        return string.Join (Separator, obj.GetType ().GetProperties (BindingFlags.Public | BindingFlags.Instance).Where (x => x.CanRead).Select (x => string.Format (Format, x.Name, x.GetValue (obj, null) ?? "null")).ToArray ());
    }
}
