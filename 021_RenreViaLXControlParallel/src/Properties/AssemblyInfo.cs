using RenreVia.Base;

// The class InterfaceFactory<ILXControl, LXControlClassAttribute> constructs from this assembly.
[assembly: LXControlClass("RenreVia.LXControl.Parallel.ParallelLXControl")]
