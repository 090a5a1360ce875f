/*
 * Memento fields holding a snowgie goal count, a turn count and a snowgie list.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using UnityEngine.UI;

public class GameModeSnowgiesMemento : Memento
{
    public int numSnowgiesGoals;
    public int turns;
    public List<Snowgie> actualSnowgies;
}
