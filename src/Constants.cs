/*
 * Holds the game version that Analytics adds as app_version to each event it logs or times.
 */
using System;

public static class Constants
{
	public static readonly String gameVersion = "1.0";
}
