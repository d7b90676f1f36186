// The start: plays the phone's part, with screens as text and typed lines as the user's touches.
var setup = new SynoTix.Phone.Setup(Console.Out);
setup.Start();
string line;
while ((line = Console.ReadLine()) != null && setup.Execute(line))
{
}
