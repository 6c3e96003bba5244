namespace OBTANEX.DGUI
{
	/// <summary>
	/// entryはUpdateメソッド、終了はHideメソッドしかやらない
	/// (終了はScreenでやったほうがいいと思っていたのだけれど、よく考え直されていいと判断したので、やることにした)
	/// </summary>
	public interface IUpdateUI
	{
		/// <summary>
		/// Hideでアニメーションが終了したときによばれる。アニメーションさせない場合はHideが呼ばれた後すぐ呼ばれる
		/// </summary>
		/// <returns>trueなら終了</returns>
		bool Update();
		/// <summary>
		/// Ends the UI; Update reports true once the hide has finished.
		/// </summary>
		void Hide(float time);
		void AnimEnd();
	}
}
