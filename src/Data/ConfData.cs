/*
 * Holds the player's settings as enum levels: message speed, game speed, BGM volume, effect volume
 * and language. Each setter also pushes the change into state that lives outside the struct. The
 * volume setters write SoundController levels, the speed setters recompute the float fields read
 * during play, and the language setter updates AG04Lib.langJP. Read builds defaults and overlays
 * any values found in conf.xml under persistentDataPath. Save writes all five values back as
 * integers.
 */
using UnityEngine;
using System.IO;
using System.Xml;

namespace OBTANEX.Data
{
	/// <summary>
	/// 設定保存ファイル
	/// </summary>
	public struct ConfData
	{
		/// <summary>
		/// 設定値
		/// </summary>
		public enum Value
		{
			/// <summary>
			/// Small and Slow share 1, and Big and Fast share 4, so the switches below handle both
			/// names through Slow and Fast; 3 has no name and falls to each switch's fallback.
			/// </summary>
			None	= 0,
			Small	= 1,
			Slow	= 1,
			Normal	= 2,
			Big		= 4,
			Fast	= 4
		}

		// メッセージスピード
		private Value _MessageSpeed;
		/// <summary>
		/// Kept in step by the MessageSpeed setter: Normal gives 1.0, Slow 2.0 and Fast 0.5.
		/// </summary>
		public float MessageSpeedValue;	// 処理中に参照する

		// ゲーム速度
		private Value _GameSpeed;
		/// <summary>
		/// Kept in step by the GameSpeed setter: Normal gives 1.0, Slow 0.5 and Fast 2.0.
		/// </summary>
		public float GameSpeedValue;		// 処理中に参照する

		// BGM Volume
		private Value _BGMVolume;

		// エフェクトVolume
		private Value _EffVolume;

		// 言語
		private SystemLanguage _Lang;

		/// <summary>
		/// 読み込み
		/// </summary>
		public static ConfData Read()
		{
			ConfData conf = new ConfData();

			// Defaults go through the properties rather than the fields, so the setters still set
			// volumes, speed values and langJP when no file exists.
			conf.MessageSpeed	= Value.Normal;
			conf.GameSpeed		= Value.Normal;
			conf.BGMVolume		= Value.Normal;
			conf.EffVolume		= Value.Normal;
			conf.Lang			= OBTANEX.Lib.CommonLib.GetLang();

			string path = GetSavePath();
			if (System.IO.File.Exists(path))
			{
				XmlDocument xdoc = new XmlDocument();
				// With a null resolver, external DTDs and entities are not fetched while loading.
				xdoc.XmlResolver = null;
				xdoc.Load(path);

				XmlNode root = xdoc.DocumentElement;

				// Elements are matched by name under whatever root element is present; unknown
				// names are ignored, missing ones keep the defaults, and non-integer text makes
				// int.Parse throw.
				foreach (XmlNode node in root.ChildNodes)
				{
					switch (node.LocalName)
					{
						case "BGMVolume":
							// The cast accepts any integer, even one with no enum name; such a
							// value reaches the fallback in _GetVolume or _GetSpeed.
							conf.BGMVolume		= (Value)int.Parse(node.InnerText);
							break;

						case "EffVolume":
							conf.EffVolume		= (Value)int.Parse(node.InnerText);
							break;

						case "GameSpeed":
							conf.GameSpeed		= (Value)int.Parse(node.InnerText);
							break;

						case "MessageSpeed":
							conf.MessageSpeed	= (Value)int.Parse(node.InnerText);
							break;

						case "Lang":
							conf.Lang			= (SystemLanguage)int.Parse(node.InnerText);
							break;
					}
				}
			}

			return conf;
		}

		/// <summary>
		/// BGMVolume
		/// </summary>
		public Value BGMVolume
		{
			set
			{
				_BGMVolume = value;
				// SoundController state is shared, so assigning this on any copy of the struct
				// changes the volume for everything.
				SoundController.BGMVolume.Value = this._GetVolume(_BGMVolume);
			}
			get { return _BGMVolume; }
		}

		/// <summary>
		/// エフェクトVolume
		/// </summary>
		public Value EffVolume
		{
			set
			{
				_EffVolume = value;
				SoundController.EffVolume.Value = this._GetVolume(_EffVolume);
			}
			get { return _EffVolume; }
		}

		/// <summary>
		/// ボリュームを決める
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private float _GetVolume(Value value)
		{
			switch (value)
			{
				case Value.None:
					return 0.0f;

				case Value.Slow:
					return 0.25f;

				case Value.Normal:
					return 0.6f;

				case Value.Fast:
					return 1.0f;
			}

			// Values with no name in the switch, such as 3, are logged and given full volume.
			Debug.LogError("_GetVolume = " + value + " error not found.");
			return 1.0f;
		}

		/// <summary>
		/// メッセージスピード
		/// </summary>
		public Value MessageSpeed
		{
			set
			{
				this._MessageSpeed = value;
				this.MessageSpeedValue = _GetSpeed(this._MessageSpeed, true);
			}
			get { return this._MessageSpeed; }
		}

		/// <summary>
		/// SpeedからValueを返す
		/// </summary>
		/// <param name="type"></param>
		/// <param name="is_inverse"></param>
		/// <returns></returns>
		private float _GetSpeed(Value type, bool is_inverse)
		{
			// The inverse table is the reciprocal of the plain one: Slow gives 2.0 here but 0.5
			// below.
			if (is_inverse)
			{
				switch (type)
				{
					case Value.Slow:
						return 2.0f;

					case Value.Normal:
						return 1.0f;

					case Value.Fast:
						return 0.5f;
				}
			}
			else
			{
				switch (type)
				{
					case Value.Slow:
						return 0.5f;

					case Value.Normal:
						return 1.0f;

					case Value.Fast:
						return 2.0f;
				}
			}

			// None and unnamed values fall through to 1.0, the same as Normal, without logging.
			return 1.0f;
		}

		/// <summary>
		/// ゲームスピード
		/// </summary>
		public Value GameSpeed
		{
			set
			{
				this._GameSpeed = value;
				this.GameSpeedValue = this._GetSpeed(this._GameSpeed, false);
			}
			get { return this._GameSpeed; }
		}

		/// <summary>
		/// 言語
		/// </summary>
		public SystemLanguage Lang
		{
			set
			{
				this._Lang = value;
				// Only Japanese sets the flag to true; every other language sets it to false.
				OBTANEX.Lib.AG04Lib.langJP = (this._Lang == SystemLanguage.Japanese);
			}
			get { return this._Lang; }
		}

		/// <summary>
		/// 保存場所
		/// </summary>
		/// <returns></returns>
		static public string GetSavePath()
		{
			return Application.persistentDataPath + "/conf.xml";
		}

		/// <summary>
		/// 保存
		/// </summary>
		public void Save()
		{
			System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";
			// The output has no XML declaration; Read still loads it as a document whose root is
			// data.
			settings.OmitXmlDeclaration = true;
			settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;

			System.Text.StringBuilder writer = new System.Text.StringBuilder();
			System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(writer, settings);

			w.WriteStartElement("data");

			w.WriteStartElement("MessageSpeed");
			w.WriteString(((int)this.MessageSpeed).ToString());
			w.WriteEndElement();

			w.WriteStartElement("GameSpeed");
			w.WriteString(((int)this.GameSpeed).ToString());
			w.WriteEndElement();

			w.WriteStartElement("BGMVolume");
			w.WriteString(((int)this.BGMVolume).ToString());
			w.WriteEndElement();

			w.WriteStartElement("EffVolume");
			w.WriteString(((int)this.EffVolume).ToString());
			w.WriteEndElement();

			w.WriteStartElement("Lang");
			w.WriteString(((int)this.Lang).ToString());
			w.WriteEndElement();

			w.WriteEndElement();
			w.Flush();

			string path = GetSavePath();
			// Overwrites the whole file each time; enums are stored as their integers, so Normal
			// is written as 2.
			System.IO.File.WriteAllText(path, writer.ToString());
		}

	}
}
