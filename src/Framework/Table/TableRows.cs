/// <summary>
/// Row shapes for the resource tables. Table&lt;T&gt; fills these public fields from columns with
/// the same names, and Id is the key GetRow uses. RankRow has no Id, so its rows are reachable only
/// through GetRows.
/// </summary>
public class LevelRow
{
    public int Id;
    public string Name;
    public int Coins;
    public int NextCoins;
    public int Arrows;
    public int Enemies;
    public int EnemyHealth;
    public int EnemyArrow;
    public float ShootTime;
}

public class HeroRow
{
    public int Id;
    public string Name;
    public string Description;
    public int Price;
    public string PriceString;
    public string Icon;
    public int Health;
    public float AimingSpeed;
    public int HeadCrit;
    public int MaxPower;
}

public class ArrowRow
{
    public int Id;
    public string Name;
    public string Description;
    public int Price;
    public string PriceString;
    public string Icon;
    /// <summary>
    /// A prefab path. BattleScene registers a prefab under it and names the object after the part
    /// that follows "Prefab/".
    /// </summary>
    public string Prefab;
    public int Damage;
    public int DelayDamage;
    public float SlowTime;
    public float FrozenTime;
}

public class StoreRow
{
    public int Id;
    public string Name;
    public string Description;
    public float Price;
    public string PriceString;
    public string PayID;
    public int Coins;
    public string Icon;
    public int Video;
}

public class RankRow
{
    public int Score;
    public string Name;
}
