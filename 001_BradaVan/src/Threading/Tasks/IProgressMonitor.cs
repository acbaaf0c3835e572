/*
 * Declares a target that takes a progress value and a display state.
 */
namespace BradaVan.Threading.Tasks;

public enum ProgressState { Idle, Normal, Indeterminate, Pause, Error }

public interface IProgressMonitor {
    ProgressState ProgressState { get; set; }
    double Progress { get; set; }
}
