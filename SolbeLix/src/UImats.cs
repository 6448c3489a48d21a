/*
 * Static Material slots shared globally; each stays null until some code assigns it.
 */
using UnityEngine;
public static class UImats {
	public static Material matUIItem;
	public static Material matUIItemOutline;
	public static Material matUIButton;
	public static Material matUIOtherGames;
	public static Material matUIOtherGamesOutline;
}
