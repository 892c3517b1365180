<?xml version="1.0" encoding="utf-8"?>
<!-- A tiny package for the streaming example: one Target for every OS code and service pack,
     with no Languages, so it matches any machine and user language. -->
<Profile>
  <Targets>
    <Target>
      <OSes>
        <OS><Enum>1</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>2</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>3</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>4</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>5</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>6</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>7</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>8</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>9</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>10</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>11</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
        <OS><Enum>12</Enum><ServicePacks>0xFFFFFFFF</ServicePacks></OS>
      </OSes>
      <Languages></Languages>
      <Ver>1</Ver>
    </Target>
  </Targets>
</Profile>
