/*
 * Assertion helpers for the stages' ConditionsChecks. Each failing check throws
 * ConditionAssetrionException carrying the condition text, and SelectAndStartNextStage catches it
 * and ends the tutorial.
 */
using System.Linq;
using LastHero.Network.Data;
using Exceptions;
using UnityEngine;

namespace Tutorial
{
  public static class TutorialUtils
  {
    public static void Assert(string conditionText, bool condition)
    {
      if (!condition)
      {
        throw new ConditionAssetrionException(conditionText);
      }
    }
    
    public static void Assert(string conditionText, Component componentCondition)
    {
      // Compares through Unity's Component equality, so a destroyed component also fails the
      // check.
      if (componentCondition == null)
      {
        throw new ConditionAssetrionException(conditionText);
      }
    }
    
    public static void AssertLevel(int level)
    {
      var palace = Palace.GetPalace();
      Assert("level == " + level, palace.level == level);
    }

    public static void AssertLevelAndExp(int level, bool requiredLevelUp = false)
    {
      var palace = Palace.GetPalace();
      // Both the level and CanLevelUp must match. For example, a palace at level 2 that can
      // already level up fails AssertLevelAndExp(2).
      Assert("exactlevel == " + level, palace.level == level && palace.CanLevelUp == requiredLevelUp);
    }

    public static void AssertRooms(int additional)
    {
      var rooms = Palace.GetAllRooms();
      // The count is relative to the palace's default rooms, so AssertRooms(0) requires exactly
      // the default number of rooms.
      Assert("roomcount == default+" + additional, rooms.Count == UniformItemDatabase.GetPalace().DefaultRooms.Count + additional);
    }

    public static void AssertWorkbenches(int workbenchesCount)
    {
      Assert("workbenchCount == " + workbenchesCount, WorkbenchesStorage.Count() == workbenchesCount);
    }

    public static void AssertEnoughHeroes(int heroIndex, int heroCount)
    {
      // First throws InvalidOperationException when no hero has that Order. Tutorial's general
      // catch handles that by also ending the tutorial.
      var hero = UniformItemDatabase.GetHeroes().First(h => h.Order == heroIndex);
      var haveEnough = Heroes.GetHeroesCount(hero.ResourceId) >= heroCount;
      Assert("heroes >= " + heroCount, haveEnough);
    }

    public static void AssertWarcamp(int partCount)
    {
      Assert("warcampPartCount == " + partCount, Warcamp.GetPartsCount() == partCount);
    }
  }
}
