/*
 * Two interfaces working against a Project: resolve to an object, or validate to a status.
 */
using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic;

public interface IReference
{
    object Resolve(Project project);
}

public interface IValidated
{
    ValidationStatus Validate(Project project);
}
