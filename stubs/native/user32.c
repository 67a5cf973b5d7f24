/* Stand-in for the one user32 entry Mono's libMonoSupportW lacks (mapped by the program's .exe.config).
 * GetComboBoxInfo: reports failure, so the program finds no drop-down list handle to hook. */
int GetComboBoxInfo(void *hwndCombo, void *pcbi)
{
    (void)hwndCombo;
    (void)pcbi;
    return 0;
}
