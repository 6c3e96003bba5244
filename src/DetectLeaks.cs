/*
 * Draws a debug text overlay on every GUI pass with counts of loaded Unity objects by type and
 * with managed and heap memory figures, and holds an editor-only helper that cycles background
 * music.
 */
using UnityEngine;
using System.Text;

public class DetectLeaks : MonoBehaviour
{
	private int bgmtoggle;
	private string[] bgms = {"bgm_d01","bgm_d02","bgm_d03","bgm_d04","bgm_d05","bgm_boss","bgm_town","bgm_title"};

	void OnGUI()
	{
		StringBuilder	builder = new StringBuilder();

		builder.Append("All "+Resources.FindObjectsOfTypeAll(typeof(Object)).Length+"\n");
		builder.Append("Textures "+Resources.FindObjectsOfTypeAll(typeof(Texture)).Length+"\n");
		builder.Append("AudioClips "+Resources.FindObjectsOfTypeAll(typeof(AudioClip)).Length+"\n");
		builder.Append("Meshes "+Resources.FindObjectsOfTypeAll(typeof(Mesh)).Length+"\n");
		builder.Append("Materials "+Resources.FindObjectsOfTypeAll(typeof(Material)).Length+"\n");
		builder.Append("GameObjects "+Resources.FindObjectsOfTypeAll(typeof(GameObject)).Length+"\n");
		builder.Append("Components "+Resources.FindObjectsOfTypeAll(typeof(Component)).Length+"\n");
	  
		// GetTotalMemory(true) runs a collection before measuring and reports bytes, while
		// systemMemorySize is in megabytes.
		builder.Append("memory "+System.GC.GetTotalMemory(true)+" / "+SystemInfo.systemMemorySize+"\n");
		builder.Append("heap "+Profiler.usedHeapSize+"\n");
	
		GUILayout.Label( builder.ToString() );	
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	/// <summary>
	/// Calls to this method compile away unless UNITY_EDITOR is defined.
	/// </summary>
	[System.Diagnostics.Conditional ("UNITY_EDITOR")]
	void changeBGM(){
		SoundController.BGMPlay(bgms[bgmtoggle],0f,0f);
		// Steps through bgms in order and wraps to 0 after the last, so bgm_title is followed by
		// bgm_d01.
		bgmtoggle++;
		if(bgmtoggle>=bgms.Length)bgmtoggle= 0;
	}
	
	[System.Diagnostics.Conditional ("UNITY_EDITOR")]
	void displayObject(){
	}
	
}
