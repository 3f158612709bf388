namespace MelbeMex
{
}
