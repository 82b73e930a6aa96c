/* Stand-in for Windows' ole32.dll (not Microsoft's code): Mono has no COM message filters, so
   CoRegisterMessageFilter, the one function ToolBoxInstaller imports, only reports success. */
int CoRegisterMessageFilter(void *newFilter, void **oldFilter)
{
	if (oldFilter)
		*oldFilter = 0;
	return 0; /* S_OK */
}
