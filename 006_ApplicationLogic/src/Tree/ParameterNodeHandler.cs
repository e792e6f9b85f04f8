using System;

namespace ApplicationLogic.Tree
{
    [Serializable]
    public class ParameterNodeHandler : BaseNodeHandler
    {
        // Empty constructor for the XML deserializer
        public ParameterNodeHandler() { }

        public override string DisplayName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public override string DisplayValue => throw new NotImplementedException();

        public override byte[] DisplayImageBytes => throw new NotImplementedException();

        public override byte[] LargeDisplayImageBytes => throw new NotImplementedException();

        public override object Item => throw new NotImplementedException();

        public override void RebuildNodesAfterLoad(Project project, bool registerApp = true, bool assignNewLocalIDs = false)
        {
            throw new NotImplementedException();
        }
    }
}
