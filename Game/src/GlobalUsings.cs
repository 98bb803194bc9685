global using Component = Ixtarex.Engine.Component;
