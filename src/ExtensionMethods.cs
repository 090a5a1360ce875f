/*
 * Holds general helpers: reflective copying of one component's declared properties and fields onto
 * another, rich-text color tags, safe string-to-enum parsing, a low-pass filter over float
 * samples, weighted random picking, and vector formatting.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;

public static class ExtensionMethods {

	public static T GetCopyOf<T> (this Component comp, T other) where T : Component {
	
		// Only members declared on the exact runtime type are copied, because DeclaredOnly
		// excludes anything inherited from base classes.
		Type type = comp.GetType();

		if (type != other.GetType()) return null; // type mis-match

		BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default | BindingFlags.DeclaredOnly;

		PropertyInfo[] pinfos = type.GetProperties(flags);
		
		foreach (var pinfo in pinfos) {
			if (pinfo.CanWrite) {
				try {
					pinfo.SetValue(comp, pinfo.GetValue(other, null), null);
				}
				catch { } // some properties throw when read or written, so any exception is ignored
			}
		}

		FieldInfo[] finfos = type.GetFields(flags);
		
		foreach (var finfo in finfos) {
			// Unlike the property loop, field copying has no try block, so an exception here
			// leaves the component partly copied.
			finfo.SetValue(comp, finfo.GetValue(other));
		}

		return comp as T;
	}

	public static T AddComponent<T> (this GameObject go, T toAdd) where T : Component
	{
		return go.AddComponent<T>().GetCopyOf(toAdd);
	}

	public static string Color(this string s, string color)
	{
		return "<color=" + color + ">" + s + "</color>";
	}

	public static TEnum ToEnum<TEnum>(this string strEnumValue, TEnum defaultValue)
	{
		// IsDefined with a string matches declared member names, so an unknown name returns the
		// default instead of throwing.
		if (!Enum.IsDefined(typeof(TEnum), strEnumValue)) {
			return defaultValue; 
		}
		
		return (TEnum)Enum.Parse(typeof(TEnum), strEnumValue);
	}

	public static List<float> GetLowPassFilteredCollection (this List<float> originalSamples, float threshold)
	{
		//compute average of first 10 samples.. for prediction purposes.
		List<float> firstSamples = originalSamples.GetRange (0, Mathf.Min (10, originalSamples.Count));
		float acc = 0;
		foreach (var sample in firstSamples) {
			acc += sample;
		}
		
		acc /= Mathf.Min (10, originalSamples.Count);
		
		float[] filteredSamples = originalSamples.ToArray ();
		//low-pass filtering
		float dt = 1.0F;
		float omega = 2 * Mathf.PI * threshold * 1.0F;
		float RC = dt / omega;
		float inverseRC = 1.0F / dt / omega;
		// The filter state starts at the mean of up to the first ten samples, so the output does
		// not ramp up from zero.
		float lastSum = acc * omega;
		float lastPeak = acc * omega;
		
		for (int i = 0; i < filteredSamples.Length; i++) {
			float dif = (lastPeak - lastSum) / RC;
			lastPeak += (filteredSamples [i] * omega - lastSum) / inverseRC;
			lastSum += dif;
			
			filteredSamples [i] = lastSum / omega;
		}
		
		return new List<float> (filteredSamples);
	}

	public static T RandomWeighted<T>(this IEnumerable<T> enumerable, Func<T,float> weightFunc) {
		float totalWeight = 0f;
		
		T selected = default(T);
		
		// Each item replaces the current pick with probability itemWeight / (totalWeight +
		// itemWeight); for weights 1, 1, 2, the third item wins with chance 2/4 and the others end
		// with 1/4 each. An empty sequence returns default(T).
		foreach (T item in enumerable) {
			float itemWeight = weightFunc.Invoke(item);
			
			float itemChance = UnityEngine.Random.value * (totalWeight + itemWeight);
			
			if (itemChance >= totalWeight)
				selected = item;
			
			totalWeight += itemWeight;
		}
		
		return selected;
	}

	public static string ToStringDetailed(this Vector2 v)
	{
		return "(" + v.x +", " + v.y + ")";
	}

	public static string ToStringDetailed(this Vector3 v)
	{
		return "(" + v.x +", " + v.y + ", " + v.z + ")";
	}
}
