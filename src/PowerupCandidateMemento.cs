/// <summary>
/// Undo state of a PowerupCandidate: the booster spawned on it and whether it was chosen.
/// </summary>
public class PowerupCandidateMemento : Memento
{
    public MortalObject instantiatedCandidate;
    public bool alreadyChosen;
}
