// Stand-ins for NGUI and the SDKs the game calls; each file says what it stands in for.
