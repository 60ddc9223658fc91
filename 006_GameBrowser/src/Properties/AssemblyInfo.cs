using System.Runtime.CompilerServices;

// The tests reach 006's internal classes (mLogin, LoginSetting, GetConfig, …) as the program joins them.
[assembly: InternalsVisibleTo("Tests")]
