using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Places reinforcements on several nations at once and takes them from the player's reinforcement
/// pool, unless a local player's tool took them already.
/// </summary>
public class PlaceTroopAction : PlayerAction
{
	private Dictionary<Nation, int> troops;
    public AudioClip audioClip;
    private bool showGlow;


    public PlaceTroopAction()
    {

    }


    public void Init(int actionId, Player actionOrigin, Dictionary<Nation, int> troops)
    {
        base.Init(actionId, actionOrigin, PlayerActionType.PLACE_TROOP_ACTION);
        this.troops = troops;
        // Remote players' placements glow so the local viewer can see where troops landed; local
        // placements don't.
        if(!GameViewController.Instance.IsPlayerLocal(actionOrigin))
        {
            this.showGlow = true;
        }

    }


    protected override void Execute()
    {
        int value;
		foreach(Nation nation in this.troops.Keys)
		{
			if (this.troops.TryGetValue(nation, out value))
			{
				nation.Troops += value;
				// Each placed troop is subtracted, e.g. placing 2 and 3 takes 5 from
				// Reinforcements; a local player's tool already took them as they were staged.
				if (!GameViewController.Instance.IsPlayerLocal(this.actionOrigin))
					this.actionOrigin.Reinforcements -= value;
				nation.gameObject.GetComponentInChildren<TextMesh>().text = nation.Troops+"";

                if(this.showGlow == true)
                {
                    Glow.CreateGlowFor(nation, true);
                }
			}
		}
        base.Execute();
    }


    public override void Run()
    {
        base.Run();
        Execute();
    }


    public override Hashtable SaveState()
    {
        Hashtable ht = base.SaveState();

        int[] nationIds = new int[this.troops.Count];
        int[] troopValues = new int[this.troops.Count];

        int value;
        int i = 0;

		// The NationIds and Troops arrays are parallel: index i in both refers to the same nation.
		foreach(Nation nation in this.troops.Keys)
		{
			if (this.troops.TryGetValue(nation, out value))
            {
                nationIds[i] = nation.nationId;
                troopValues[i] = value;
            }
            i++;
		}

        ht.Add("NationIds", nationIds);
        ht.Add("Troops", troopValues);

        return ht;
    }
}
