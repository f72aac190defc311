using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Computer opponent that weighs continent borders and troop needs when reinforcing, attacking,
/// moving troops and fortifying.
/// </summary>
public class HardCPUPlayerController : CPUPlayerController {

	protected override void ThinkAboutMovingTroops () {

		int moveTroopAmountDesire = 0;

		// first get the list of continents owned by player
		List<Continent> ownedContinents = game.map.GetContinentsOwnedByPlayer (player);

		// the attacking nation guards an owned continent against other continents, favor keeping troops there
		if (ownedContinents.Contains (player.LastAttackingNation.continent) && player.LastAttackingNation.HasIntercontinentalConnection ()) {
			moveTroopAmountDesire -= 2;
		}

		// the conquered nation guards an owned continent against other continents, favor moving troops there
		if (ownedContinents.Contains (player.LastConqueredNation.continent) && player.LastConqueredNation.HasIntercontinentalConnection ()) {
			moveTroopAmountDesire += 2;
		}

		// can every enemy connection of the conquered nation also be reached from the attacking nation?
		bool attackingNationSharesConqueredEnemyConnections = true;
		foreach (Nation lastConquerNationConnection in player.LastConqueredNation.connections) {
			if (lastConquerNationConnection.Owner != player) {
				bool sharedConnection = false;
				foreach (Nation lastAttackingNationConnection in player.LastAttackingNation.connections) {
					if (lastConquerNationConnection == lastAttackingNationConnection) {
						sharedConnection = true;
						break;
					}
				}
				attackingNationSharesConqueredEnemyConnections = attackingNationSharesConqueredEnemyConnections && sharedConnection;
			}
		}

		if (!attackingNationSharesConqueredEnemyConnections) {
			// can every enemy connection of the attacking nation also be reached from the conquered nation?
			bool conqueredNationSharesAttackingEnemyConnections = true;
			foreach (Nation lastAttackNationConnection in player.LastAttackingNation.connections) {
				if (lastAttackNationConnection.Owner != player) {
					bool sharedConnection = false;
					foreach (Nation lastConquerNationConnection in player.LastConqueredNation.connections) {
						if (lastConquerNationConnection == lastAttackNationConnection) {
							sharedConnection = true;
							break;
						}
					}
					conqueredNationSharesAttackingEnemyConnections = conqueredNationSharesAttackingEnemyConnections && sharedConnection;
				}
			}

			if (conqueredNationSharesAttackingEnemyConnections) {
				// One troop always has to stay behind, so at most the attacking nation's troops
				// minus one can move, capped at 3.
				int movableTroops = player.LastAttackingNation.Troops- 1;
				moveTroopAmountDesire += Mathf.Min (3, movableTroops);
			}
		} else {
		
			int troopsNeededToAttack = CalculateTroopsNeededToAttack (player.LastAttackingNation);
			int troopsNeededToDefend = CalculateTroopsNeededToDefend (player.LastAttackingNation);
			float deficit = Mathf.Max (troopsNeededToAttack, troopsNeededToDefend);

			if (player.LastAttackingNation.HasIntercontinentalConnection()) {
				foreach(Continent c in ownedContinents) {
					if (c.nations.Contains(player.LastAttackingNation)) {
						deficit += UnityEngine.Random.Range(1, 3);
						break;
					}
				}
			}

			float troopsNeededForConqueredNation = Mathf.Max (CalculateTroopsNeededToAttack (player.LastConqueredNation), CalculateTroopsNeededToDefend (player.LastConqueredNation));
			int troopCount = player.LastAttackingNation.Troops;
			// Only the surplus above the deficit, minus the troop that stays, is considered. For
			// example, 8 troops with a deficit of 4 give 3 movable.
			if (troopCount > deficit && troopsNeededForConqueredNation > 0f) {
				float extraTroopForAttackingNation = troopCount - deficit - 1f;
				moveTroopAmountDesire += (int)Mathf.Min (3f, extraTroopForAttackingNation);			

			}
		}

		// This cap keeps at least one troop behind.
		if (moveTroopAmountDesire > 0) {

			// making sure we don't send more troops than the attacking nation total
			moveTroopAmountDesire = Mathf.Min(moveTroopAmountDesire, player.LastAttackingNation.Troops - 1);

			// no more than 3 troops
			if (player.PlayerPhase == PlayerPhase.ATTACK) {
				moveTroopAmountDesire = Mathf.Min(3, moveTroopAmountDesire);
			}

			MoveTroopAction action = ActionFactory.Instance.CreateMoveTroopAction (
				player, 
				player.LastAttackingNation,
				player.LastConqueredNation, 
				moveTroopAmountDesire);
			
			player.AddActionToQueue (action);
			
			if (gameViewController.OnlineGame) {
				gameViewController.SendAction (action);
			}
		}
		
		
		
		// The phase always returns to attack, whether or not troops moved.
		SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.ATTACK);
		player.AddActionToQueue (phaseAction);
		
		if (gameViewController.OnlineGame) {
			gameViewController.SendAction (phaseAction);
		}
	}
	
	/// <summary>
	/// Queues at most one move per call, then returns. The end-turn phase is queued only when no
	/// move qualifies.
	/// </summary>
	protected override void ThinkAboutFortifications ()
	{
		// first get the continents we own
		// then from the continents we own see which nation and within that which connection
		// have more danger of being attacked
		// remember that we only need to fortify if it's towards the players continent and
		// towards an inter continental connection
		
		List<Continent> ownedContinents = game.map.GetContinentsOwnedByPlayer (player);
		
		
		// for all nationsOwned, for all connections for all connections until we find the
		// connection that's dangerous and we can fortify, if the connection is already fortified
		// then skip
		
		foreach (Nation nation in player.NationsOwned) {
			int troopsAvailable = nation.NumberOfTroopsAvailableForMovement;
			if (troopsAvailable > 0) {
				int troopsNeededToDefend = CalculateTroopsNeededToDefend (nation);
				
				// if the nation has inter continental connection and it's of the player continent
				// add two arbitrary points to the defense
				
				if (IsNationInContinents (ownedContinents, nation) && nation.HasIntercontinentalConnection()) {
					troopsNeededToDefend += 2;
				}
				
				// Moves toward an owned neighbour lacking defence first, and only then toward one
				// that can attack.
				if (troopsAvailable > troopsNeededToDefend) {
					// we can fortify as we have more troops than we need to defend
					int troopsToMove = troopsAvailable - troopsNeededToDefend;
					
					// get the nation in order of more danger to be attacked
					
					foreach (Nation nationConnection in nation.connections) {
						if (nationConnection.Owner == player) {
							int troopsNeededToDefendNationConnection = (CalculateTroopsNeededToDefend (nationConnection) - nationConnection.Troops);
							if (troopsNeededToDefendNationConnection > 0) {
								// we need to move troops 
								MoveTroopAction moveHigherDefenseAction = ActionFactory.Instance.CreateMoveTroopAction (player, nation, nationConnection, Mathf.Min (troopsNeededToDefendNationConnection, troopsToMove));
								player.AddActionToQueue (moveHigherDefenseAction);	
								if (gameViewController.OnlineGame) {
									gameViewController.SendAction (moveHigherDefenseAction);
								}
								return;
							}
							
						}
					}
					
					int troopsNeededToAttack = CalculateTroopsNeededToAttack (nation);
					if (troopsAvailable > troopsNeededToAttack) {
						
						troopsToMove = troopsAvailable - troopsNeededToAttack;
						foreach (Nation nationConnection in nation.connections) {
							if (nationConnection.Owner == player) {
								int troopsNeededToAttackFromNationConnection = CalculateTroopsNeededToAttack (nationConnection);
								if (troopsNeededToAttackFromNationConnection > 0) {
									MoveTroopAction moveAction = ActionFactory.Instance.CreateMoveTroopAction (player, nation, nationConnection, Mathf.Min(troopsNeededToAttackFromNationConnection, troopsToMove));
									player.AddActionToQueue (moveAction);
									if (gameViewController.OnlineGame) {
										gameViewController.SendAction (moveAction);
									}
									return;
								}
							}	
						}
					}
					
					if (troopsAvailable > troopsNeededToAttack && troopsAvailable > troopsNeededToDefend) {
						// seriosly this nation is surrounded with nations that belong to us, we need to stop moving to them so much
						// choose between more or less extern
						Nation nationWithMoreExtensiveConnections = null;
						// The seed compares the nation's enemy connection count with its
						// neighbours' total connection counts.
						int enemyConnectionsForNationWithMostConnection = nation.GetEnemyControlledNationConnectionsCount(player);
						
						foreach (Nation connection in nation.connections) {
							if (connection.Owner == player) {
								if (connection.connections.Count > enemyConnectionsForNationWithMostConnection) {
									nationWithMoreExtensiveConnections = connection;
									enemyConnectionsForNationWithMostConnection = connection.connections.Count;
								}
							}
						}
						
						if (nationWithMoreExtensiveConnections != null) {
							MoveTroopAction moveAction = ActionFactory.Instance.CreateMoveTroopAction (player, nation, nationWithMoreExtensiveConnections, troopsToMove);
							player.AddActionToQueue (moveAction);
							if (gameViewController.OnlineGame) {
								gameViewController.SendAction (moveAction);
							}
							return;
						} else {
							if (!nation.HasIntercontinentalConnection()) {
								// try to move towards an own nation with an inter continental connection
								foreach (Nation connection in nation.connections) {
									if (connection.Owner == player && connection.HasIntercontinentalConnection()) {
										MoveTroopAction moveAction = ActionFactory.Instance.CreateMoveTroopAction (player, nation, connection, troopsToMove);
										player.AddActionToQueue (moveAction);
										if (gameViewController.OnlineGame) {
											gameViewController.SendAction (moveAction);
										}
										return;
									}
								}	
							}
						}
					}
				}
				
			}
		}
		
		SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN);
		player.AddActionToQueue (phaseAction);
		if (gameViewController.OnlineGame) {
			gameViewController.SendAction (phaseAction);
		}
		
		return;
	}
	
	protected override bool ThinkAboutReinforcements ()
	{
		
		// With no reinforcements left, both opening rounds end the turn. Normal rounds go to
		// continent reinforcements when a continent is owned, or straight to attack otherwise.
		if (player.Reinforcements == 0) {
			// no more reinforcements left, end the reinforcements turn
			
			if (game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND || game.RoundType == RoundType.SECOND_REINFORCEMENTS_ROUND ) {
				// only available during the whole first round
				SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.END_TURN);
				player.AddActionToQueue (phaseAction);
				
				if (gameViewController.OnlineGame) {
					gameViewController.SendAction (phaseAction);
				}
				
			} else {
				
				if (player.GetOwnedContinents ().Count == 0) {
					SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.ATTACK);
					player.AddActionToQueue (phaseAction);
					
					if (gameViewController.OnlineGame) {
						gameViewController.SendAction (phaseAction);
					}
				} else{
					SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.CONTINENT_REINFORCEMENTS);
					player.AddActionToQueue (phaseAction);
					
					if (gameViewController.OnlineGame) {
						gameViewController.SendAction (phaseAction);
					}
				}
			}
			
			return false;
		}
		
		// if no continents are owned, just deliver in the most vulnerable nations of the player
		// otherwise try to calculate the most vulnerable continents of the player if there are continents owned
		
		Continent mostVulnerableContinent = null;
		
		List<Continent> continentsOwned = game.map.GetContinentsOwnedByPlayer (player);
		if (continentsOwned.Count > 0) {
			mostVulnerableContinent = GetContinentInMostDangerousSituation (continentsOwned);
		}
		
		
		if (mostVulnerableContinent != null) {
			
			// we have the most vulnerable continent,
			// within this continent we calculate the most vulnerable nation of defense
			// which is in continent that has more enemies at its flanks
			
			Nation mostVulnerableNation = null;
			int mostTroopsNeededForDefense = 0;
			
			// Only owned border nations with an intercontinental link are considered. If none
			// needs more than 0 troops, mostVulnerableNation stays null.
			foreach (Nation n in mostVulnerableContinent.nations) {
				
				// only nations with inter continental connection
				if (n.Owner == player && n.HasIntercontinentalConnection()) {
					int troopsNeededToDefend = CalculateTroopsNeededToDefend(n);
					
					if (troopsNeededToDefend > mostTroopsNeededForDefense) {
						mostVulnerableNation = n;
						mostTroopsNeededForDefense = troopsNeededToDefend;
					}
					
				}
			}
			Dictionary<Nation, int> vulnerableNationPlacements = new Dictionary<Nation, int> ();
			// One troop per call. Returning true asks for another reinforcement pass.
			vulnerableNationPlacements.Add (mostVulnerableNation, Mathf.Min (player.Reinforcements, 1));

			PlaceTroopAction action = ActionFactory.Instance.CreatePlaceTroopAction (player, vulnerableNationPlacements);
			player.AddActionToQueue (action);
			if (gameViewController.OnlineGame) {
				gameViewController.SendAction (action);
			}
			
			return true;
		}
		
		// next is to not attack in this case, but try to find out nations that are closer to player owneed continents, so it can more easily defend those continents because of the flanks
		
		List<ContinentToConquer> continentsWithPriority = GetContinentsToConquer ();
		
		Continent priorityContinent = null;
		
		if (continentsWithPriority.Count == 0) {
			// start just arbitrary choose a continent 
			
			List<Continent> currentContinentsOwned = game.map.GetContinentsOwnedByPlayer (player);
			
			if (currentContinentsOwned.Count > 0) {
				int randomIndex = UnityEngine.Random.Range (0, currentContinentsOwned.Count);
				
				priorityContinent = currentContinentsOwned [randomIndex];
			}
		} else {
			priorityContinent = continentsWithPriority [0].continent;
			
		}
		
		int mostSameContinentEnemyTroops = 0;
		int mostOtherContinentEnemyTroops = 0;
		int troopsNeededToAttack = 0;
		
		
		Nation nationToReinforce = null;
		
		foreach (Nation n in priorityContinent.nations) {
			if (n.Owner == player) { // if the current player owns this priority continent/nation
				// calculate defense/attack capacity
				int troopsNeededToAttackFromNation = CalculateTroopsNeededToAttack (n);
				
				
				// we need to choose a nation where there is a chance to attack, so we 
				// don't really make the exercise to reinforce one because there is no viable nation
				if (troopsNeededToAttackFromNation > 0) {
					// just reinforce one that has more enemy connections
					int sameContinentEnemyTroops = 0;
					int otherContinentEnemyTroops = 0;
					
					foreach (Nation nationConnection in n.connections) {
						if (nationConnection.Owner != player) {
							if (Nation.IsConnectionIntercontinental(n, nationConnection)) {
								otherContinentEnemyTroops+= nationConnection.Troops;
							} else {
								sameContinentEnemyTroops+=nationConnection.Troops;
							}
						}
					}
					
					// The nation with the most enemy troops on same-continent links wins. Ties go
					// to the one with more enemy troops across continents.
					if (sameContinentEnemyTroops > mostSameContinentEnemyTroops) {
						mostSameContinentEnemyTroops = sameContinentEnemyTroops;
						troopsNeededToAttack = troopsNeededToAttackFromNation;
						mostOtherContinentEnemyTroops = otherContinentEnemyTroops;
						nationToReinforce = n;
					} else if (sameContinentEnemyTroops == mostSameContinentEnemyTroops && otherContinentEnemyTroops > mostOtherContinentEnemyTroops) {
						nationToReinforce = n;
						troopsNeededToAttack = troopsNeededToAttackFromNation;
						mostOtherContinentEnemyTroops = otherContinentEnemyTroops;
					}
				}
			}
		}
		
		// Fallback: reinforce the owned nation bordering the most enemies and place every
		// remaining reinforcement there.
		if (nationToReinforce == null) {
			// this indicates that our player doesn't have any nation close to the priority continent that could be reinforced right away
			// so we need to choose a nation that is close to conqure some enemy nation
			
			int nationConnectionToEnemiesCount = 0;
			
			foreach (Nation nation in player.NationsOwned) {
				int moreNationConnectionToEnemies = 0;
				foreach (Nation nationConnection in nation.connections) {
					if (nationConnection.Owner != player) {
						moreNationConnectionToEnemies++;
					}
				}
				
				if (moreNationConnectionToEnemies > nationConnectionToEnemiesCount) {
					nationToReinforce = nation;
					nationConnectionToEnemiesCount = moreNationConnectionToEnemies;
					troopsNeededToAttack = player.Reinforcements;
				}
			}
		}
		
		Dictionary<Nation, int> placements = new Dictionary<Nation, int> ();
		placements.Add (nationToReinforce, Mathf.Min (player.Reinforcements, troopsNeededToAttack));
		
		PlaceTroopAction placeAction = ActionFactory.Instance.CreatePlaceTroopAction (player, placements);
		player.AddActionToQueue (placeAction);
		if (gameViewController.OnlineGame) {
			gameViewController.SendAction (placeAction);
		}
		
		return true;
	}
	
	
	protected override void ThinkNextAttack ()
	{
		
		
		// first get a list of nations that match the player's nation
		List<NationOffensivePossibility> nationOffensivePossibilities = new List<NationOffensivePossibility>();
		
		foreach (Nation n in player.NationsOwned) {
			if (n.Troops > 1) {
				float capacity = CalculateOffensiveCapacity(n);
				if ( capacity > 0){
					NationOffensivePossibility nop = new NationOffensivePossibility ();
					nop.nation = n;
					nop.offensiveCapacity = capacity;
					nationOffensivePossibilities.Add (nop);
				}
			}
		}
		
		
		foreach (NationOffensivePossibility nop in nationOffensivePossibilities) {
			
			// The attack threshold grows with the square root of conquests this turn. For example,
			// an aggressiveness of 2 after 4 conquests needs a capacity of 4.
			double minimumOffensiveCapacity = player.NumberOfConqueredNationsInTurn == 0 ? player.Agressiveness : (double) player.Agressiveness * (Mathf.Sqrt(player.NumberOfConqueredNationsInTurn));
			if (nop.offensiveCapacity >= minimumOffensiveCapacity) {
				Nation nationToConquer = null;
				float priority = 0;
				
				// conquer the nation that is not owned by player (neutral or enemy)
				foreach (Nation nationConnection in nop.nation.connections) {
					if (nationConnection.Owner != player) {
						// remember the remaining troops
						
						float nationRemainingTroops = Mathf.Max (nop.nation.Troops - nationConnection.Troops, 1);
						// multiply by 1.5 if the conquered nation and this nation are in the same continent
						if (nop.nation.continent == nationConnection.continent) {
							nationRemainingTroops *= 1.5f;
						}
						
						if(ObjectiveManager.getPlayerToDestroy(player.objectiveId, nationConnection.Owner)){
							nationRemainingTroops *= 1.2f;
						}
						
						if (nationRemainingTroops > priority) {
							nationToConquer = nationConnection;
							priority = nationRemainingTroops;
						}
					}
				}
				
				if (nationToConquer != null) {
					AttackAction action = ActionFactory.Instance.CreateAttackAction (player, nop.nation, nationToConquer);
					player.AddActionToQueue (action);
					if (gameViewController.OnlineGame) {
						gameViewController.SendAction (action);
					}
					
					return;
				}
			}		
		}
		
		
		// we need to find out nations that could conquer with an total number of troops of 2 * connectionnation.Troops 
		
		if (player.NumberOfConqueredNationsInTurn == 0) {
			foreach (NationOffensivePossibility nop in nationOffensivePossibilities) {
				
				Nation nationToConquer = null;
				
				foreach (Nation nationConnection in nop.nation.connections) {
					if (nationConnection.Owner != player) {
						if (nop.nation.Troops >= 2 * nationConnection.Troops) {
							nationToConquer = nationConnection;
							break;
						}
					}
				}
				
				if (nationToConquer) {
					AttackAction action = ActionFactory.Instance.CreateAttackAction (player, nop.nation, nationToConquer);
					player.AddActionToQueue (action);
					if (gameViewController.OnlineGame) {
						gameViewController.SendAction (action);
					}
					return;
				}
			}
		}
		
		SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.FORTIFY);
		player.AddActionToQueue (phaseAction);
		if (gameViewController.OnlineGame) {
			gameViewController.SendAction (phaseAction);
		}
	}

}
