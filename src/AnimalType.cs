/// <summary>
/// The order matches AnimalCtrl's animation names, which the cast int indexes.
/// </summary>
public enum AnimalType
{
    BabyChick,
    Chicken,
    Cow,
    Duck,
    Piggy,
    Sheep
}
