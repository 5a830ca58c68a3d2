/*
 * Holds the terrain and digitiser as static properties, so they stay null until assigned and are
 * shared by all callers.
 */
using System;
using UnityEngine;
using Stat = System.String;
using AssemblyCSharp;

public class GeometryFacade
{
	public static IMapDataInterface Terrain { get; set;}
	public static IDigitiser Digitiser { get; set;}
	public interface IDigitiser 
	{
		void GetPointMarkerInfo (out GameObject prefab, out GameObject parent);
		bool IsTemporaryLine (AssemblyCSharp.Line line, bool isZoneLine);
	}
}
