/// <summary>
/// Event that carries whether the parental control panel was just shown (true) or closed (false).
/// </summary>
[GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.NotRequired)]
public class ParentalControlUiShowed : GEvents.ActionEvent<ParentalControlUiShowed>
{
    public ParentalControlUiShowed(bool showed)
    {
        this.Showed = showed;
    }

    public bool Showed { get; private set; }
}
