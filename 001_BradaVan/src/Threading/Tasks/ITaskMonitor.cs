/*
 * Extends progress monitoring with receiving text messages from a running task.
 */
namespace BradaVan.Threading.Tasks;

public interface ITaskMonitor : IProgressMonitor {
    void OnMessageSent(string message);
}
