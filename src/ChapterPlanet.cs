using UnityEngine;
using System;

/// <summary>
/// The level select: the chapters and their level buttons.
/// </summary>
public class ChapterPlanet : LittleMissBehaviour {

	const string MENUS_ISSUE = "Filled by the menus issue (level select).";

	[HideInInspector] public bool transitioningToLevel;

	public static ChapterPlanet Instance { get; private set; }

	public float GetButtonAlpha(int chapter) { throw new NotImplementedException(MENUS_ISSUE); }
	public void SetActivePlanet(ButtonChapterPlanet button) { throw new NotImplementedException(MENUS_ISSUE); }
}
