// Entry point of the API stand-in (see ExpenseApi.cs).
munificence.ExpenseApi.ExpenseApi.Create(args).Run();
