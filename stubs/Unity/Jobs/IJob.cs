// Stand-in for Unity.Jobs.IJob: a job is a struct with Execute; Run calls it on the calling thread.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public static class IJobExtensions
    {
        public static void Run<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
        }
    }
}
