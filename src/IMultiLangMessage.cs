/*
 * Names and descriptions, set from Japanese and English strings and read back as one.
 */
namespace OBTANEX
{
	/// <summary>
	/// 日英にともなうメソッドが追加されるIF
	/// </summary>
	internal interface IMultiLangMessage
	{
		string getName();
		string getDescription();
		void setName(string strJP, string strEN);
		void setDescription(string strJP, string strEN);
	}
}
