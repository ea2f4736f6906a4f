namespace DigCore { }
