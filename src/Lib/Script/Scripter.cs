using System.Collections.Generic;
using OBTANEX.DGUI;

namespace OBTANEX.Lib.Script
{
	public class Scripter
	{
		public enum GotoTypes { Dungeon, City, Title, NewGameAfter }
		public delegate void CompleteHandler(string label);
		public event CompleteHandler Complete;
		public GotoTypes Goto;
		public Scripter(ImageObjController controller, List<UIObj> objs) { }
		public void Read(string scriptText) { throw new System.NotImplementedException(); }
		public bool Check(string block) { throw new System.NotImplementedException(); }
		public void Exec(string block) { throw new System.NotImplementedException(); }
		public void Dispose() { }
	}
}
