namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// A task that runs to its end once started.
    /// </summary>
    public abstract class BaseNonCancelableTask : BaseTask
    {
        protected abstract void DoAction();

        public override void Run()
        {
            DoAction();
        }
    }
}
