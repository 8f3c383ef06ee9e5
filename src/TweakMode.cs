/*
 * Serializable enum with two values, Simple and Advanced, selecting a tweak mode.
 */
using System;
using UnityEngine;

[Serializable]
public enum TweakMode
{
	Simple,
	Advanced,
}
