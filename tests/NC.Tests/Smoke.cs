namespace NC.Tests { }
