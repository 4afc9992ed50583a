/*
 * Stand-in for Windows' user32.dll, built by 001_VelsaZo/VelsaZo.csproj into libuser32.so, where
 * Mono looks for "user32". It holds the one function that VelsaZo calls: VistaSecurity's
 * SendMessage, which sets the administrator shield on a button. There is no such shield outside
 * Windows, so the message is taken and nothing is drawn.
 */
unsigned int SendMessage(void *hWnd, unsigned int msg, unsigned int wParam, unsigned int lParam)
{
    return 0;
}
