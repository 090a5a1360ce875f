/*
 * Value type that describes one subtitle line by key, timing, height and colour; the constructor
 * sets both fade times to -1.
 */
using UnityEngine;

public struct SubtitleElementData
{
	public string key;
	public float time;
	public float fadeInTime;
	public float fadeOutTime;
	public float height;
	public Color color;

	public SubtitleElementData(string key, float time, float height, Color color)
	{
		this.key = key;
		this.time = time;
		this.height = height;
		this.color = color;
		this.fadeInTime = -1;
		this.fadeOutTime = -1;
	}

}
