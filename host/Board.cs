using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static GameHost.SceneKit;

namespace GameHost
{
	/// <summary>A nation's owner by name and colour, as its colour shows it on the board, and whether it glows.</summary>
	public class OwnerLabel : MonoBehaviour
	{
		public Nation nation;
		public TextMesh label;

		void Update()
		{
			Player owner = nation.Owner;
			label.text = owner == null ? string.Empty : owner.playerName + " (" + ColorManager.getName(owner.colorId) + ")";
			label.text += nation.GetComponentInChildren<Glow>() != null ? " (highlighted)" : string.Empty;
		}
	}

	/// <summary>
	/// The host's own small board: six continents of two or three nations, linked across continents,
	/// card types spread over the nations. Input for the Map scene, not game data.
	/// </summary>
	public static class Board
	{
		private static readonly string[][] continents =
		{
			new[] { "AMENORTE", "3", "Alaska", "Canada", "Mexico" },
			new[] { "AMESUR", "2", "Brazil", "Argentina" },
			new[] { "EUROPA", "3", "Spain", "France", "Russia" },
			new[] { "AFRICA", "2", "Egypt", "Congo" },
			new[] { "ASIA", "3", "China", "India", "Japan" },
			new[] { "OCEANIA", "2", "Borneo", "Australia" },
		};

		private static readonly string[] links =
		{
			"Alaska-Canada", "Canada-Mexico", "Alaska-Japan", "Mexico-Brazil", "Brazil-Argentina", "Brazil-Congo",
			"Egypt-Congo", "Egypt-Spain", "Spain-France", "France-Russia", "Russia-China", "China-India",
			"China-Japan", "Egypt-India", "India-Borneo", "Borneo-Australia", "Canada-France",
		};

		private static readonly CardType[] cardTypes = { CardType.BALOON, CardType.CANNON, CardType.SHIP };

		public const int InitialReinforcementCount = 3;
		public const int MinRoundReinforcementCount = 3;

		/// <summary>The board without its objects, for the game server: each nation's id, continent, card type and neighbours, in id order.</summary>
		public static IEnumerable<(int Id, contName Continent, CardType Card, int[] Neighbours)> Facts
		{
			get
			{
				List<string> names = NationNames.ToList();
				foreach (string[] row in continents)
				{
					foreach (string name in row.Skip(2))
					{
						int id = names.IndexOf(name);
						int[] neighbours = links.Select(link => link.Split('-')).Where(ends => ends.Contains(name))
							.Select(ends => names.IndexOf(ends[0] == name ? ends[1] : ends[0])).ToArray();
						yield return (id, (contName)System.Enum.Parse(typeof(contName), row[0]), cardTypes[id % cardTypes.Length], neighbours);
					}
				}
			}
		}

		/// <summary>Nations in board order (their ids).</summary>
		public static IEnumerable<string> NationNames
		{
			get
			{
				foreach (string[] continent in continents)
				{
					for (int i = 2; i < continent.Length; i++)
					{
						yield return continent[i];
					}
				}
			}
		}

		public static Map Build(GameObject parent)
		{
			Map map = Make<Map>("Map", parent);
			Dictionary<string, Nation> nations = new Dictionary<string, Nation>();
			List<Continent> built = new List<Continent>();
			foreach (string[] row in continents)
			{
				Continent continent = new Continent();
				continent.contName = (contName)System.Enum.Parse(typeof(contName), row[0]);
				continent.value = int.Parse(row[1]);
				continent.nations = new List<Nation>();
				for (int i = 2; i < row.Length; i++)
				{
					Nation nation = Nation(row[i], nations.Count, map.gameObject);
					continent.nations.Add(nation);
					nations[row[i]] = nation;
				}
				built.Add(continent);
			}
			foreach (string link in links)
			{
				string[] ends = link.Split('-');
				nations[ends[0]].connections.Add(nations[ends[1]]);
				nations[ends[1]].connections.Add(nations[ends[0]]);
			}
			map.continents = built.ToArray();
			map.islands = new[] { nations["Japan"], nations["Borneo"], nations["Australia"] };
			map.initialReinforcementCount = InitialReinforcementCount;
			map.minRoundReinforcementCount = MinRoundReinforcementCount;
			return map;
		}

		/// <summary>A nation of the board: its picture, tank, troops and owner labels, with no links yet.</summary>
		public static Nation Nation(string name, int id, GameObject parent)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<SpriteRenderer>();
			Make<SpriteRenderer>("Tank", go);
			Make<TextMesh>(name + "Troops", go).text = "1";
			Nation nation = go.AddComponent<Nation>();
			OwnerLabel owner = go.AddComponent<OwnerLabel>();
			owner.nation = nation;
			owner.label = Make<TextMesh>(name + "Owner", go);
			nation.nationId = id;
			nation.localizationKey = name;
			nation.cardType = cardTypes[id % cardTypes.Length];
			nation.connections = new List<Nation>();
			return nation;
		}
	}
}
