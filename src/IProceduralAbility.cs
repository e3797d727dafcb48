using System.Collections.Generic;

/// <summary>
/// An ability that scales itself by the values of a blackboard, e.g. "SIZE", "DAMAGE" and "CLARITY" of a gem.
/// </summary>
public interface IProceduralAbility
{
    void ModifyAbility(Dictionary<string, float> blackboard);
}
