// Stand-in for Unity's job system (Unity.Jobs): IJob, IJobParallelFor, JobHandle and Schedule.
// Schedule runs the job at once on the calling thread; the handle then only reports it done.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
            return new JobHandle();
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
            return new JobHandle();
        }
    }
}
