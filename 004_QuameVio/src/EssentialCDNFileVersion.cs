/*
 * Serializable record pairing a version string with a list of file names, so Unity's serializer
 * can read or write both together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct EssentialCDNFileVersion
{
	public string version;
	public List<string> essentialFilesList;
}
