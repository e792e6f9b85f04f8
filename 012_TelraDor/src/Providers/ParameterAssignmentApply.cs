using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.ParameterSignatures;

namespace TelraDor.Providers;

/// <summary>
/// The one fault-atomic mutation seam every tool routes through (design §6.3.9). It takes the
/// snapshot, mutates, and on any fault restores that snapshot and rethrows, so the caller writes
/// back only on success and a failed load/save cannot half-apply. Nothing downstream of a faulted
/// <c>ApplyAssignments</c> may write.
/// </summary>
internal static class ParameterAssignmentApply
{
    public static int Apply(Project project, IReadOnlyList<OaxCheckedAssignment> accepted)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(accepted);

        // Every snapshot is taken before anything is changed, and each one copies the list, so
        // clearing a signature later does not empty its snapshot. A null list is restored as
        // empty.
        List<(BaseParameterSignature Signature, List<BaseAssignment> Snapshot)> snapshots = new(accepted.Count);
        foreach (OaxCheckedAssignment assignment in accepted)
        {
            snapshots.Add((assignment.Signature,
                new List<BaseAssignment>(assignment.Signature.Assignments ?? new List<BaseAssignment>())));
        }

        try
        {
            foreach (OaxCheckedAssignment assignment in accepted)
            {
                // Every mode starts from an empty list, so Clear needs no further work.
                assignment.Signature.RemoveAllAssignments();

                switch (assignment.Mode)
                {
                    case OaxAssignmentMode.Values:
                        {
                            foreach (OaxAssignedItem entry in assignment.Items)
                            {
                                Write(project, assignment.Signature, entry);
                            }
                            break;
                        }
                    case OaxAssignmentMode.Edit:
                        {
                            WriteEdit(project, assignment);
                            break;
                        }
                    case OaxAssignmentMode.Unassign:
                        {
                            break;
                        }
                    default:
                        {
                            // A null Item writes nothing, so the parameter ends up empty.
                            Write(project, assignment.Signature, assignment.Item);
                            break;
                        }
                }
            }
        }
        catch (Exception)
        {
            Restore(snapshots);
            throw;
        }

        // Clear entries also count towards this number.
        return accepted.Count;
    }

    private static void WriteEdit(Project project, OaxCheckedAssignment assignment)
    {
        // The snapshot is rebuilt 0..count-1 without each removed slot, with every added entry
        // placed at its index. An added entry with no At is appended after the kept ones.
        IReadOnlyList<BaseAssignment> snapshot = assignment.Snapshot;

        // The loop runs one step past the end so that entries added at Count, or with no At, are
        // placed last. Example: snapshot [a,b], index 0 removed, x added at 1 gives [x,b]. An At
        // above Count is never written.
        for (int index = 0; index <= snapshot.Count; index++)
        {
            foreach (OaxAddedEntry added in assignment.Added)
            {
                // At a given index, an added entry goes before the kept entry at that index.
                if (added.At == index || (index == snapshot.Count && added.At is null))
                {
                    Write(project, assignment.Signature, added.Item);
                }
            }

            if (index < snapshot.Count && !assignment.RemovedIndexes.Contains(index))
            {
                assignment.Signature.AddAssignment(snapshot[index]);
            }
        }
    }

    private static void Restore(List<(BaseParameterSignature Signature, List<BaseAssignment> Snapshot)> previous)
    {
        foreach ((BaseParameterSignature signature, List<BaseAssignment> snapshot) in previous)
        {
            // Each signature is restored under its own try, so one failure does not stop the
            // others.
            try
            {
                signature.RemoveAllAssignments();
                foreach (BaseAssignment assignment in snapshot)
                {
                    signature.AddAssignment(assignment);
                }
            }
            catch (Exception)
            {
                // Best effort; the writer reports the fault to the caller anyway.
            }
        }
    }

    private static void Write(Project project, BaseParameterSignature signature, OaxAssignedItem? item)
    {
        if (item is null)
        {
            return;
        }

        if (item.IsReference)
        {
            AppNodeReference reference = item.ToResult
                ? new PropertyReference(item.TargetLocalId!, item.TargetItem!)
                : new ParameterReference(item.TargetLocalId!, item.TargetItem!);
            signature.AddAssignment(new ReferenceAssignment(reference, project));
            return;
        }

        ValueAssignment assignment = new(signature, project);
        // The new assignment is removed before throwing, so an empty value is not left on the
        // signature.
        if (assignment.DataObject is null)
        {
            // A component LC without instance access has no data object to write a literal into.
            signature.RemoveAssignment(assignment);
            throw new OaxUnavailableException(
                "This parameter could not be written on this instance.",
                "Ask the user to set it in the parameter dialog.");
        }

        assignment.DataObject.Value = item.Value;
        if (item.DisplayValue is not null)
        {
            assignment.DataObject.DisplayValue = item.DisplayValue;
        }
    }
}
