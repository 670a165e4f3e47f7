/*
 * Loads bot opponents and name lists from a config dictionary, then picks a bot for a player by
 * rating. LoadBotData fills bots, firstNames and lastNames. GetRandomBotByRating then chooses a
 * bot within the configured pvp_rank_variance of the rating and gives it a random full name. Each
 * Bot keeps its raw team list, and RandomizePets turns it into BotPet entries with one randomly
 * chosen asset per team slot.
 */
using LORVINOR.Base;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Bot
{
    /// <summary>
    /// Holds one team slot's values parsed from config text; each Min and Max pair keeps the range
    /// bounds, and no value inside the range is picked here.
    /// </summary>
    public class BotPet
    {
        public string asset;
        public float defMin;
        public float defMax;
        public float attackMin;
        public float attackMax;
        public float speed;
        public float speedVariance;

        public BotPet() {}
    }

    public string name;
    public int rank;
    public int rating;
    private List<object> team;

    public List<BotPet> pets = new List<BotPet>();

    /// <summary>
    /// Reads rank, rating and team through ToString or a cast, so a number may arrive as any type
    /// whose text parses as an int; name is left unset until a bot is picked.
    /// </summary>
    public Bot(Dictionary<string,object> data)
    {
        rank = int.Parse(data["rank"].ToString());
        rating = int.Parse(data["rating"].ToString());
        team = data["team"] as List<object>;
    }

    /// <summary>
    /// Clears pets and rebuilds them with one per team entry. Example: pets "a,b,c" picks an index
    /// from 0 to 2, because the int form of Random.Range excludes its upper bound. A health_range
    /// of "10-20" gives defMin 10 and defMax 20.
    /// </summary>
    public void RandomizePets()
    {
        pets.Clear();

        for (var i = 0; i < team.Count; i++)
        {
            Dictionary<string, object> teamPet = team[i] as Dictionary<string, object>;

            // pets
            string petsStr = teamPet["pets"].ToString();
            string[] petAssets = petsStr.Split(',');
            int randomPetIndex = Random.Range(0, petAssets.Length);
            var botPet = new BotPet();
            botPet.asset = petAssets[randomPetIndex];

            // health
            petsStr = teamPet["health_range"].ToString();
            petAssets = petsStr.Split('-'); 
            botPet.defMin = float.Parse(petAssets[0]);
            botPet.defMax = float.Parse(petAssets[1]);
 
            // attack
            petsStr = teamPet["attack_range"].ToString();
            petAssets = petsStr.Split('-');
            botPet.attackMin = float.Parse(petAssets[0]);
            botPet.attackMax = float.Parse(petAssets[1]);
 
            // attack speed
            botPet.speed = float.Parse(teamPet["attack_speed"].ToString());
            botPet.speedVariance = float.Parse(teamPet["attack_speed_variance"].ToString());

            pets.Add(botPet);
        }
    }
}

[Prefab("BotDataManager")]
public class BotDataManager : Singleton<BotDataManager>
{
    public List<Bot> bots = new List<Bot>();
    public List<string> firstNames = new List<string>();
    public List<string> lastNames = new List<string>();
    
    void Awake()
    {
        if (GameObjectRemoveHelper.FindAndRemoveGameObject(gameObject, "BotDataManager"))
        {
            return;
        }
		DontDestroyOnLoad(gameObject);
        DLog.Log("Bot Data Manager On", DLogColor.YELLOW);
    }

    /// <summary>
    /// Acts only when "bots" is present, and in that case "first_names" and "last_names" must also
    /// exist. Entries are appended, so a second call adds duplicates.
    /// </summary>
    public void LoadBotData(Dictionary<string, object> dict)
    {
        if (dict.ContainsKey("bots"))
        {
            List<object> botsData = dict["bots"] as List<object>;

            for (int i = 0; i < botsData.Count; i ++)
            {
                Dictionary<string, object> bot = botsData[i] as Dictionary<string, object>;
                var botData = new Bot(bot);
                bots.Add(botData);
            }

            botsData = dict["first_names"] as List<object>;
            for (int i = 0; i < botsData.Count; i ++)
            {
                firstNames.Add(botsData[i].ToString());
            }

            botsData = dict["last_names"] as List<object>;
            for (int i = 0; i < botsData.Count; i ++)
            {
                lastNames.Add(botsData[i].ToString());
            }
        }
    }

    /// <summary>
    /// Example: with rating 1000 and variance 50, bots rated 950 to 1050 inclusive qualify, and one
    /// of them is picked uniformly at random. If none qualify, the last loaded bot is returned. The
    /// chosen Bot object is shared, so its new name replaces the one given on any earlier pick.
    /// </summary>
    public Bot GetRandomBotByRating(int rating)
    {
        int pvpRankVariance = int.Parse(ConfigDataManager.Instance.GetConfigValue("pvp_rank_variance").ToString());

        List<Bot> eligibleOpponents = new List<Bot>();
        for (var i = 0; i < bots.Count; i++)
        {
            var b = bots[i];
            if (b.rating >= rating - pvpRankVariance && b.rating <= rating + pvpRankVariance)
            {
                eligibleOpponents.Add(b);
            }
        }

        if (eligibleOpponents.Count > 0)
        {
            var bot = eligibleOpponents[Random.Range(0, eligibleOpponents.Count)];
            bot.name = GenerateName();
            return bot;
        }

        var foo = bots[bots.Count - 1];
        foo.name = GenerateName();
        return bots[bots.Count - 1];
    }

    /// <summary>
    /// The int form of Random.Range excludes its upper bound, so both indexes stay within their
    /// lists; an empty name list makes the lookup throw.
    /// </summary>
    private string GenerateName()
    {
        int rndNameA = Random.Range(0, firstNames.Count);
        int rndNameB = Random.Range(0, lastNames.Count);
        return firstNames[rndNameA] + " " + lastNames[rndNameB];
    }
}
