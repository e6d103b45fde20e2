using Xunit;

// The assistant's main window, its INI files and the stand-in's port 9030 are shared by the whole
// process, so test collections run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
