global using Component = Ixtarex.Engine.Component;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
