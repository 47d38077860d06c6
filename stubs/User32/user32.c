/* Stand-in for the Windows user32.dll, SendMessageA only: the list views of the Client Monitor
 * (CDrawListItem, CDrawSoftwareListItem) send LVM_SETCOLUMNORDERARRAY to reorder their columns.
 * This library accepts the call and returns 0 (nothing reordered), so the views go on drawing.
 * Built from source by AmConsViews.csproj with gcc into bin/libuser32.so, where Mono finds
 * DllImport("user32.dll") as libuser32.so. */
int SendMessageA(int hwnd, int msg, int wParam, int *lParam)
{
	(void)hwnd; (void)msg; (void)wParam; (void)lParam;
	return 0;
}
