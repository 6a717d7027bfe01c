// Entry point of the device stand-in (see Phone.cs): dotnet run --project stubs/Device [--data DIR]
using munificence.Device;

var dataFolder = args.Length == 2 && args[0] == "--data" ? args[1] : ".device";
var phone = new Phone(dataFolder);
phone.Run(Console.In, Console.Out, echo: Console.IsInputRedirected);
