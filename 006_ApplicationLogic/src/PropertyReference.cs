using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using System;

namespace ApplicationLogic
{
    /// <summary>
    /// Names a result or property of an app node.
    /// </summary>
    [Serializable]
    public class PropertyReference : ItemReference
    {
        public PropertyReference()
        {
        }

        public PropertyReference(string nodeID, string itemID) : base(nodeID, itemID)
        {
        }

        public override ValidationStatus Validate(Project project)
        {
            throw new NotImplementedException();
        }

        public BaseResult GetCorrespondingResult(Project project)
        {
            throw new NotImplementedException();
        }
    }
}
