/*
 * Serializable enum with three values selecting a lens flare style.
 */
using System;
using UnityEngine;

[Serializable]
public enum LensflareStyle
{
	Ghosting,
	Hollywood,
	Combined,
}
